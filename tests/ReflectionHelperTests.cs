/*
 * Tests ReflectionHelper's name-based access: getting and setting members, copying between objects
 * whose members match by name, deep comparison including cycles, copying from a DataRow, XML
 * output and serialization, and error logging. The nested classes give members of each shape.
 * Person and PersonRecord swap field and property for Name and Age, so copying and comparing must
 * treat fields and properties alike. Account holds value types and a reference back to an Account.
 * Broken throws from its property, and NotSerializable has no parameterless constructor.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;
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
            public object[] Items;
        }

        public class PersonRecord
        {
            public string Name;
            public int Age { get; set; }
            /// <summary>
            /// Note exists only on PersonRecord, so copies from a Person are expected to leave it
            /// as it was.
            /// </summary>
            public string Note;
        }

        public class Account
        {
            public decimal Balance;
            public Guid Id;
            public TimeSpan Term;
            public DayOfWeek Day;
            /// <summary>
            /// Partner lets two accounts refer to each other, forming a cycle the comparison must
            /// get through.
            /// </summary>
            public Account Partner;
        }

        public class Archive
        {
            /// <summary>
            /// This class shares the simple name Person with the outer nested class but has other
            /// members. Copying between two of them is expected to carry Title across.
            /// </summary>
            public class Person
            {
                public string Title;
            }
        }

        public class Broken
        {
            public int Value
            {
                get { throw new NotSupportedException(); }
                set { throw new NotSupportedException(); }
            }
        }

        public class NotSerializable
        {
            /// <summary>
            /// With only this constructor, the test expects SerializeObject to throw
            /// InvalidOperationException for this type.
            /// </summary>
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
            // An unknown member name is expected to give null rather than throw.
            Assert.Null(ReflectionHelper.getValue(person, "Missing"));

            PersonRecord record = new PersonRecord { Note = "kept" };
            ReflectionHelper.copyObjects(person, record);
            Assert.Equal("Ana", record.Name);
            Assert.Equal(41, record.Age);
            Assert.Equal("kept", record.Note);

            // Members found on only one side, like Note, are expected to be ignored, so Name and
            // Age decide the result.
            Assert.True(ReflectionHelper.AreEqual(person, record));
            record.Age = 42;
            Assert.False(ReflectionHelper.AreEqual(person, record));
            // The third argument limits the comparison to the named members, so the differing Age
            // no longer counts.
            Assert.True(ReflectionHelper.AreEqual(person, record, new[] { "Name" }));
            Assert.False(ReflectionHelper.AreEqual(person, null));
            // Members that are null on both objects, such as Name here, are expected to compare
            // equal.
            Assert.True(ReflectionHelper.AreEqual(new Person { Age = 1 }, new PersonRecord { Age = 1 }));

            Archive.Person archived = new Archive.Person();
            ReflectionHelper.copyObjects(new Archive.Person { Title = "kept" }, archived);
            Assert.Equal("kept", archived.Title);
        }

        [Fact]
        public void ValuesAndObjectsReferringToEachOtherCompare()
        {
            Account first = new Account { Balance = 10.5m, Day = DayOfWeek.Friday };
            first.Partner = new Account { Partner = first };
            Account second = new Account { Balance = 10.5m, Day = DayOfWeek.Friday };
            second.Partner = new Account { Partner = second };
            // Each account's partner points back to it, so the comparison is expected to end
            // despite the cycle. Decimal, enum and default Guid and TimeSpan values are compared
            // by value.
            Assert.True(ReflectionHelper.AreEqual(first, second));

            second.Partner.Balance = 1;
            // A change one level down, inside the cycle, must still be found.
            Assert.False(ReflectionHelper.AreEqual(first, second));
        }

        [Fact]
        public void APropertyThatThrowsGivesItsOwnError()
        {
            // The getter's exception is expected wrapped in TargetInvocationException, with the
            // original kept as InnerException. The setter is expected to behave the same way.
            Exception read = Assert.Throws<TargetInvocationException>(() => ReflectionHelper.getValue(new Broken(), "Value"));
            Assert.IsType<NotSupportedException>(read.InnerException);
            Assert.Throws<TargetInvocationException>(() => ReflectionHelper.setValue(new Broken(), "Value", 1));
        }

        [Fact]
        public void CopyFromADataRowTurnsDBNullIntoNull()
        {
            DataTable table = new DataTable();
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Age", typeof(int));
            table.Rows.Add(DBNull.Value, 30);

            PersonRecord record = new PersonRecord { Name = "replaced", Note = "kept" };
            // Columns are matched to members by name. DBNull is expected to overwrite Name with
            // null, while Note, which has no column, is kept.
            ReflectionHelper.copyObjects(table.Rows[0], record);
            Assert.Null(record.Name);
            Assert.Equal(30, record.Age);
            Assert.Equal("kept", record.Note);
        }

        [Fact]
        public void XmlRepresentationAndSerializationRoundTrip()
        {
            Person person = new Person { Name = "Ana", Age = 41, Items = new object[] { 3 } };
            string xml = ReflectionHelper.getXmlRepresentation(person);
            // The XML representation is expected to wrap the object in Root and Item elements,
            // with members written as attributes.
            Assert.StartsWith("<Root><Item ", xml);
            Assert.Contains("Name=\"Ana\"", xml);
            Assert.Contains("Age=\"41\"", xml);

            string serialized = ReflectionHelper.SerializeObject(person);
            // The serialized form is expected to carry the type's full name in a type attribute.
            // DeserializeObject fills the object passed by ref, including the boxed int in Items.
            Assert.Contains("type=\"" + typeof(Person).FullName + "\"", serialized);
            object copy = new Person();
            ReflectionHelper.DeserializeObject(ref copy, serialized);
            Assert.Equal("Ana", ((Person)copy).Name);
            Assert.Equal(41, ((Person)copy).Age);
            Assert.Equal(3, ((Person)copy).Items.Single());

            // Serializing null is expected to give an empty string rather than throw.
            Assert.Equal(string.Empty, ReflectionHelper.SerializeObject(null));
        }

        [Fact]
        public void SerializationErrorsAreLoggedUnderReflectionHelper()
        {
            MemoryAppender memory = ConfigurationTests.Memory();
            // Memory makes sure log4net is configured, and Clear leaves only this test's event for
            // Single to find.
            memory.Clear();
            Assert.Throws<InvalidOperationException>(() => ReflectionHelper.SerializeObject(new NotSerializable(1)));
            LoggingEvent error = memory.GetEvents().Single();
            Assert.Equal(Level.Error, error.Level);
            // The error is expected under ReflectionHelper's logger, not under the test class that
            // made the call.
            Assert.Equal(typeof(ReflectionHelper).FullName, error.LoggerName);
        }
    }
}
