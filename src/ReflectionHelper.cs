using System;
using System.Collections;
using System.Data;
using System.Reflection;
using System.Xml;
using System.Web;
using System.Security.Cryptography;
using System.IO;
using System.Text;

namespace com.quadaro.commons
{
    /// <summary>
    /// Reflection helpers over public properties and fields, with member tables cached per type for
    /// the life of the process.
    /// </summary>
    public class ReflectionHelper
    {
        private const string ITEM = "Item";
        private const string TYPE = "type";
        private const string NAME = "name";
        private const string ROOT = "Root";
        /// <summary>
        /// Keyed by the type's full name, holding member name to PropertyInfo or FieldInfo.
        /// </summary>
        private static Hashtable membersOfType = new Hashtable();
        private static object lck = new object();
        /// <summary>
        /// Holds the intersection of two member tables, keyed by both type names.
        /// </summary>
        private static Hashtable mappings = new Hashtable();
        /// <summary>
        /// Each thread gets its own list, so cycle tracking in AreEqual never sees pairs from
        /// another thread.
        /// </summary>
        [ThreadStatic]
        private static ArrayList comparing;

        private static string getTypeKey(Type type)
        {
            return type.FullName;
        }

        private static string getMemberKey(Type type, string member)
        {
            return getTypeKey(type) + member;
        }

        //consigue el intersect entre ambas tablas usando la primera tabla como base
        private static Hashtable getIntersect(object key1, Hashtable table1, object key2, Hashtable table2)
        {
            Hashtable result = null;
            // Example: for types A.X and B.Y the key is "A.X||B.Y". Once an entry exists it is
            // returned as is, whatever tables are passed later.
            string rkey = String.Format("{0}||{1}", key1, key2);
            // Hashtable allows concurrent readers alongside one writer, so only the insert takes
            // the lock, and the check is repeated inside it.
            if (!mappings.ContainsKey(rkey))
            {
                lock (lck)
                {
                    if (!mappings.ContainsKey(rkey))
                    {
                        result = new Hashtable();
                        foreach (object key in table1.Keys)
                        {
                            if (table2.ContainsKey(key))
                            {
                                // Values come from table1, so callers get the source type's member
                                // info.
                                result.Add(key, table1[key]);
                            }
                        }
                        mappings.Add(rkey, result);
                    }
                }
            }
            result = mappings[rkey] as Hashtable;
            return result;
        }

        //consigue el MemberInfo, si lo encuentra como propiedad lo retorna como property,
        //de lo contrario lo retorna como field, si no lo encuentra retorna null
        private static MemberInfo getMemberInfo(Type type, string fieldname)
        {
            MemberInfo result = null;
            // A property is tried first, so a property wins over a field of the same name.
            result = type.GetProperty(fieldname);
            if (result == null) result = type.GetField(fieldname);
            return result;
        }

        //obtiene la tabla de informacion de miembros asociada con el tipo,
        //al cual se le puede usar para identificar si un objeto tiene una propiedad
        //con determinado nombre, los miembros reflection de los items regresados pueden retornar
        //nulo si solo se interesa de la existencia del item y no su valor
        private static Hashtable getMemberInfos(Type type)
        {
            Hashtable result = null;
            if (type != null)
            {
                string typekey = getTypeKey(type);
                // Unlocked reads are allowed by Hashtable's single-writer rule. A miss rechecks
                // under the lock so only one thread builds the table.
                if (membersOfType.ContainsKey(typekey))
                {
                    result = membersOfType[typekey] as Hashtable;
                }
                else
                {
                    lock (lck)
                    {
                        if (!membersOfType.ContainsKey(typekey))
                        {
                            PropertyInfo[] pprops = type.GetProperties();
                            Hashtable props = new Hashtable();
                            foreach (PropertyInfo pinfo in pprops)
                            {
                                // A field entry can hold null when a property of the same name was
                                // found first. Callers that only test for the key still work.
                                PropertyInfo pi = getMemberInfo(type, pinfo.Name) as PropertyInfo;
                                props.Add(pinfo.Name, pi);
                            }
                            FieldInfo[] fprops = type.GetFields();
                            foreach (FieldInfo pinfo in fprops)
                            {
                                FieldInfo fi = getMemberInfo(type, pinfo.Name) as FieldInfo;
                                props.Add(pinfo.Name, fi);
                            }
                            result = props;
                            membersOfType.Add(typekey, result);
                        }
                        else 
                        {
                            result = membersOfType[typekey] as Hashtable;
                        }
                    }

                }
            }
            return result;
        }

        //consigue el valor del campo especificado por nombre en un objeto dado,
        //de igual manera lo puede hacer sobre un campo o una propiedad
        public static object getValue(object targetobject, string fieldname)
        {
            if (targetobject != null)
            {
                MemberInfo mi = getMemberInfo(targetobject.GetType(), fieldname);
                if (mi != null)
                {
                    try
                    {
                        // For a field member the property cast gives null, so the access throws
                        // and the catch reads it as a field instead. If the member is not a field,
                        // the exception is rethrown.
                        PropertyInfo prinfo = mi as PropertyInfo;
                        if (prinfo.CanRead)
                        {
                            return prinfo.GetValue(targetobject, null);
                        }
                        else
                        {
                            return null;
                        }

                    }
                    catch (Exception)
                    {
                        FieldInfo finfo = mi as FieldInfo;
                        if (finfo == null) throw;
                        return finfo.GetValue(targetobject);
                    }
                }
            }
            return null;
        }

        //asigna el valor de un campo dado por el nombre, ya sea campo o propiedad
        //este no llama a la tabla de reflection info de miembros para que es mas rapido
        public static void setValue(object targetobject, string fieldname, object newValue)
        {
            if (targetobject != null)
            {
                MemberInfo mi = getMemberInfo(targetobject.GetType(), fieldname);
                if (mi != null)
                {
                    try
                    {
                        PropertyInfo prinfo = mi as PropertyInfo;
                        // A property without a setter is skipped silently. Field members go
                        // through the catch the same way as in getValue.
                        if (prinfo.CanWrite)
                        {
                            prinfo.SetValue(targetobject, newValue, null);
                        }
                        
                    }
                    catch (Exception)
                    {
                        FieldInfo finfo = mi as FieldInfo;
                        if (finfo == null) throw;
                        finfo.SetValue(targetobject, newValue);
                    }
                }
            }
        }

        //copea de un objeto el contenido de sus propiedades a otro objeto, solo se copean
        //las propiedades o miembros que ambos objetos comparten
        public static void copyObjects(object source, object target)
        {
            if (source != null && target != null)
            {
                Hashtable sourcemem = getMemberInfos(source.GetType());
                Hashtable targetmem = getMemberInfos(target.GetType());
                Hashtable intersect = getIntersect(source.GetType(), sourcemem, target.GetType(), targetmem);
                // Only members present on both types are copied. Types sharing no public member
                // leave the target unchanged.
                foreach (String key in intersect.Keys)
                {
                    object value = getValue(source, key);
                    setValue(target, key, value);
                }
            }
        }

        //copia de un DataRow y sus campos a un objeto que contiene las propiedades
        //que anteriormente se acaban de llenar del data row
        public static void copyObjects(DataRow source, object target)
        {
            if (source != null && target != null)
            {
                Hashtable targetmem = getMemberInfos(target.GetType());
                // Only members whose name matches a column are set. DBNull becomes null, so
                // value-type members must accept null through conversion.
                foreach (String key in targetmem.Keys)
                {
                    if (source.Table.Columns.Contains(key))
                    {
                        object value = source[key];
                        if (DBNull.Value.Equals(value))
                        {
                            value = null;
                        }
                        setValue(target, key, value);
                    }
                }
            }


        }

        public static bool AreEqual(object source, object target)
        {
            return AreEqual(source, target, null);
        }

        public static bool AreEqual(object source, object target, String[] fields)
        {
            // Two nulls are equal, but one null and one non-null are not.
            if (source == null && target == null) return true;
            bool result = (source != null && target != null);
            if (result)
            {
                // A null or empty field list means every shared member is compared. The filter
                // applies only at this level, because nested values are compared in full.
                bool onlyFields = fields != null && fields.Length > 0;
                Hashtable fieldTable = null;
                if (onlyFields)
                {
                    fieldTable = new Hashtable();
                    for (int i = 0; i < fields.Length; i++)
                    {
                        fieldTable.Add(fields[i], fields[i]);
                    }
                }
                
                Type type = source.GetType();
                // Simple values are compared with Equals, and only the source's type decides this
                // branch.
                if (type.IsPrimitive
                    || type.IsValueType
                    || type.Equals(typeof(String))
                    || type.Equals(typeof(DateTime)))
                {
                    result = source.Equals(target);
                }
                else
                {
                    //un par que ya se esta comparando, por objetos que se refieren entre si, se toma como igual
                    if (comparing == null) comparing = new ArrayList();
                    // A pair already under comparison higher up the stack is treated as equal,
                    // which stops endless recursion on objects that refer to each other.
                    foreach (object[] pair in comparing)
                    {
                        if (pair[0] == source && pair[1] == target) return true;
                    }
                    object[] current = new object[] { source, target };
                    comparing.Add(current);
                    try
                    {
                        Hashtable sourcemem = getMemberInfos(source.GetType());
                        Hashtable targetmem = getMemberInfos(target.GetType());
                        Hashtable intersect = getIntersect(source.GetType(), sourcemem, target.GetType(), targetmem);
                        // Objects with no public member in common are never equal.
                        result = intersect.Count > 0;
                        if (result)
                        {
                            foreach (String key in intersect.Keys)
                            {
                                if (!onlyFields || (fieldTable.ContainsKey(key)))
                                {
                                    Object value1 = getValue(source, key);
                                    Object value2 = getValue(target, key);
                                    result = AreEqual(value1, value2);
                                    if (!result)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        // The pair is removed even when a comparison throws, so later calls on
                        // this thread do not wrongly see it as in progress.
                        comparing.Remove(current);
                    }
                }
                
            }
            return result;
        }

        #region Conversion

        private object GetConvertedValue(string propertyValue, string propertyType)
        {
            Type t = Type.GetType(propertyType);
            object oTarget = new object();

            if (t == Type.GetType("System.String"))
            {
                oTarget = propertyValue.Trim();
            }
            else
            {
                oTarget = Activator.CreateInstance(t);
                // Strings are returned trimmed. Any other type must have a parameterless
                // constructor and a public Parse(string).
                oTarget = t.InvokeMember("Parse", System.Reflection.BindingFlags.InvokeMethod, null, oTarget, new string[] { propertyValue.Trim() });
            }
            return oTarget;
        }
        #endregion Conversion

        private static void setAttribute(XmlElement element, string name, Object value)
        {
            if (value != null)
            {
                element.SetAttribute(name, value.ToString());
            }
        }

        private static void setObject(XmlElement element, string name, Object value, bool recurrent)
        {
            try
            {
                if (value != null)
                {
                    Type type = value.GetType();
                    // Primitives, strings and DateTime become attributes. So does every value
                    // below the top level, through ToString.
                    if (type.IsPrimitive
                    || type.Equals(typeof(String))
                    || type.Equals(typeof(DateTime))
                    || (!recurrent)) //o no es recurrente el metodo
                    {
                        setAttribute(element, name, value);
                        return;
                    }
                    // Only the top-level object becomes a child element, so nesting is one level
                    // deep.
                    XmlElement child = element.OwnerDocument.CreateElement(name);
                    element.AppendChild(child);
                    if (type.IsArray)
                    {
                        Array arr = (Array)value;
                        for (int i = 0; i < arr.Length; i++)
                        {
                            // Array items are named Item0, Item1 and so on.
                            setObject(child, ITEM + i, arr.GetValue(i), false);
                        }
                    }
                    else
                    {
                        Hashtable members = getMemberInfos(type);
                        // Hashtable key order is not defined, so attribute order can differ
                        // between runs.
                        foreach (string key in members.Keys)
                        {
                            string membername = ((MemberInfo)members[key]).Name;
                            object val = getValue(value, membername);
                            setObject(child, membername, val, false);
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        //obtiene la representacion XML de un objeto, esta representacion contiene recursion
        //o sea que tambien escribe las llamadas anidadas, los items de un array o lista los define
        //por defecto con Item[index] por si nombre, donde [Item] es constante y [index] es el numero
        //del item
        public static string getXmlRepresentation(object pObject)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement(ROOT);
            doc.AppendChild(root);
            // Example: an object with Name "a" gives <Root><Item Name="a" /></Root>, and a null
            // object gives <Root />.
            setObject(root, ITEM, pObject, true);
            return doc.InnerXml;
        }

        #region Serializacion Custom
        /// <summary>
        /// Convert UTF8 byte array to string
        /// </summary>
        /// <param name="characters"></param>
        /// <returns></returns>
        private static string UTF8ByteArrayToString(Byte[] characters)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            String constructedString = encoding.GetString(characters);
            return (constructedString);
        }

        /// <summary>
        /// Convert String to UTF8 byte array
        /// </summary>
        /// <param name="pXmlString"></param>
        /// <returns></returns>
        private static Byte[] StringToUTF8ByteArray(string pXmlString)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            Byte[] byteArray = encoding.GetBytes(pXmlString);
            return byteArray;
        }

        /// <summary>
        /// Copies the namespace declarations of one element to another, so that the prefixes of its content stay declared
        /// </summary>
        private static void copyNamespaceDeclarations(XmlElement source, XmlElement target)
        {
            foreach (XmlAttribute attribute in source.Attributes)
            {
                if (attribute.Prefix == "xmlns")
                {
                    target.SetAttribute(attribute.Name, attribute.Value);
                }
            }
        }

        /// <summary>
        /// This method serialize the object and add an extra element to the XML string to specify what type is the Object we are serializing.
        /// </summary>
        /// <param name="pObject"></param>
        /// <returns></returns>
        public static string SerializeObject(object pObject)
        {
            // Null serializes to an empty string.
            if (pObject == null)
            {
                return string.Empty;
            }

            try
            {
                String XmlizedString = null;
                MemoryStream memoryStream = new MemoryStream();
                System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(pObject.GetType());
                XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8);
                xs.Serialize(memoryStream, pObject);
                memoryStream = (MemoryStream)xmlTextWriter.BaseStream;
                XmlizedString = UTF8ByteArrayToString(memoryStream.ToArray());

                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(XmlizedString);
                XmlElement node = xmlDocument.DocumentElement;

                //Generate Root element
                XmlElement root = xmlDocument.CreateElement(ROOT);
                //Generate Name Attribute
                root.SetAttribute(NAME, node.Name);
                //Generate Type Attribute
                root.SetAttribute(TYPE, pObject.GetType().FullName);

                //Generate the serialize object as InnerXml string
                string tempInner = node.InnerXml;
                // The namespace declarations are copied before the inner markup is parsed, so
                // prefixes such as xsi still resolve.
                copyNamespaceDeclarations(node, root);
                root.InnerXml = tempInner;

                //replace the old root with the new one
                xmlDocument.RemoveChild(node);
                // Example: <Foo xmlns:xsi="..."><A>1</A></Foo> becomes <Root name="Foo"
                // type="Ns.Foo" xmlns:xsi="..."><A>1</A></Root>.
                xmlDocument.AppendChild(root);
                XmlizedString = xmlDocument.InnerXml;

                return XmlizedString;
            }
            catch (Exception exception)
            {
                Log4NetHelper.LogInstance.Error(exception);
                throw exception;
            }
        }

        /// <summary>
        /// This Method replaces the root node with one named after the type of pObject
        /// and deserializes the resulting XML into pObject.
        /// </summary>
        /// <param name="pObject"></param>
        public static void DeserializeObject(ref object pObject, String pXmlizedString)
        {
            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                // With no resolver, external DTDs and entities are not fetched while loading.
                xmlDocument.XmlResolver = null;
                xmlDocument.LoadXml(pXmlizedString);
                XmlElement root = xmlDocument.DocumentElement;

                // pObject must be a non-null instance of the target type. Its short type name must
                // equal the root name XmlSerializer expects, which holds only when no XmlRoot
                // attribute renames it.
                String rootName = pObject.GetType().Name;
                XmlElement node = xmlDocument.CreateElement(rootName);
                String tempInner = root.InnerXml;
                copyNamespaceDeclarations(root, node);
                node.InnerXml = tempInner;
                xmlDocument.RemoveChild(root);
                xmlDocument.AppendChild(node);
                pXmlizedString = xmlDocument.InnerXml;

                //Create instance of XmlSerializer using the Type of the pObject
                System.Xml.Serialization.XmlSerializer xs;
                xs = new System.Xml.Serialization.XmlSerializer(pObject.GetType());

                MemoryStream memoryStream = new MemoryStream(StringToUTF8ByteArray(pXmlizedString));
                XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8);
                // The caller's reference is replaced by a new instance, and the object passed in
                // is not filled.
                pObject = xs.Deserialize(memoryStream);
            }
            catch (Exception e)
            {
                Log4NetHelper.LogInstance.Error(pXmlizedString, e);
                throw e;
            }
        }
        #endregion
    }
}
