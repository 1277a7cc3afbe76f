/*
 * Models the entries of a service provider list in configuration: clear, remove by name, and add
 * by name together with a type name.
 */
using System;

namespace com.quadaro.commons.security.serviceprovider.config
{
    public class ServiceProviderConfigElement
    {
        public ServiceProviderConfigElement()
        {  
        }
    }

    public class NamedServiceProviderConfigElement: ServiceProviderConfigElement
    {
        private string m_Name;
        
        public NamedServiceProviderConfigElement(string name)
        {
            Name = name;
        }
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        /// <summary>
        /// Equality depends only on Name, compared ordinally, and ignores the concrete subclass, so
        /// RemoveConfigElement("x") equals AddConfigElement("x", "T").
        /// </summary>
        public override bool Equals(object obj)
        {
            NamedServiceProviderConfigElement details = obj as NamedServiceProviderConfigElement;
            if (details == null)
            {
                return false;
            }
            return Name.Equals(details.Name);
        }

        /// <summary>
        /// Hashes the same field that Equals compares, keeping hash-based collections consistent
        /// with it, so a set holds at most one element per name.
        /// </summary>
        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }
    }

    public class ClearConfigElemnt: ServiceProviderConfigElement
    {
        public ClearConfigElemnt()
        { 
        }
    }

        public class RemoveConfigElement: NamedServiceProviderConfigElement
    {
        public RemoveConfigElement(string name)
            :base(name)
        {
        }
    }

    public class AddConfigElement: NamedServiceProviderConfigElement
    {
        /// <summary>
        /// Type name paired with the Name; this class only stores it.
        /// </summary>
        private string m_TypeName;

        public AddConfigElement(string name, string typeName)
            : base(name)
        {
            TypeName = typeName;
        }

        public string TypeName
        {
            get { return m_TypeName; }
            set { m_TypeName = value; }
        }

    }
}
