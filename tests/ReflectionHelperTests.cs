using System;
using System.Data;
using System.Linq;
using log4net.Appender;
using log4net.Core;
using Xunit;

namespace com.quadaro.commons.Tests
{
    public class ReflectionHelperTests
    {
        public class Person
        {
            public string Name { get; set; }
            public int Age;
        }

        public class PersonRecord
        {
            public string Name;
            public int Age { get; set; }
            public string Note;
        }

        public class NotSerializable
        {
            public NotSerializable(int value)
            {
            }
        }

        [Fact]
        public void MembersByNameGetSetCopyAndCompare()
        {
            Person person = new Person();
            ReflectionHelper.setValue(person, "Name", "Ana");
            ReflectionHelper.setValue(person, "Age", 41);
            Assert.Equal("Ana", ReflectionHelper.getValue(person, "Name"));
            Assert.Equal(41, ReflectionHelper.getValue(person, "Age"));
            Assert.Null(ReflectionHelper.getValue(person, "Missing"));

            PersonRecord record = new PersonRecord { Note = "kept" };
            ReflectionHelper.copyObjects(person, record);
            Assert.Equal("Ana", record.Name);
            Assert.Equal(41, record.Age);
            Assert.Equal("kept", record.Note);

            Assert.True(ReflectionHelper.AreEqual(person, record));
            record.Age = 42;
            Assert.False(ReflectionHelper.AreEqual(person, record));
            Assert.True(ReflectionHelper.AreEqual(person, record, new[] { "Name" }));
            Assert.False(ReflectionHelper.AreEqual(person, null));
        }

        [Fact]
        public void CopyFromADataRowTurnsDBNullIntoNull()
        {
            DataTable table = new DataTable();
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Age", typeof(int));
            table.Rows.Add(DBNull.Value, 30);

            PersonRecord record = new PersonRecord { Name = "replaced", Note = "kept" };
            ReflectionHelper.copyObjects(table.Rows[0], record);
            Assert.Null(record.Name);
            Assert.Equal(30, record.Age);
            Assert.Equal("kept", record.Note);
        }

        [Fact]
        public void XmlRepresentationAndSerializationRoundTrip()
        {
            Person person = new Person { Name = "Ana", Age = 41 };
            string xml = ReflectionHelper.getXmlRepresentation(person);
            Assert.StartsWith("<Root><Item ", xml);
            Assert.Contains("Name=\"Ana\"", xml);
            Assert.Contains("Age=\"41\"", xml);

            string serialized = ReflectionHelper.SerializeObject(person);
            Assert.Contains("type=\"" + typeof(Person).FullName + "\"", serialized);
            object copy = new Person();
            ReflectionHelper.DeserializeObject(ref copy, serialized);
            Assert.Equal("Ana", ((Person)copy).Name);
            Assert.Equal(41, ((Person)copy).Age);

            Assert.Equal(string.Empty, ReflectionHelper.SerializeObject(null));
        }

        [Fact]
        public void SerializationErrorsAreLoggedUnderReflectionHelper()
        {
            MemoryAppender memory = ConfigurationTests.Memory();
            memory.Clear();
            Assert.Throws<InvalidOperationException>(() => ReflectionHelper.SerializeObject(new NotSerializable(1)));
            LoggingEvent error = memory.GetEvents().Single();
            Assert.Equal(Level.Error, error.Level);
            Assert.Equal(typeof(ReflectionHelper).FullName, error.LoggerName);
        }
    }
}
