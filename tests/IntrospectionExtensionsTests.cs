/*
 * Checks that GetTypeInfo on LogEntry returns the very same object as the Type itself.
 */
using System.Reflection;
using DokanNet.Logging;
using NUnit.Framework;

namespace DokanNet.Tests
{
    public class IntrospectionExtensionsTests
    {
        [Test]
        public void GetTypeInfoReturnsTheTypeItself()
        {
            Assert.AreSame(typeof(LogEntry), typeof(LogEntry).GetTypeInfo());
        }
    }
}
