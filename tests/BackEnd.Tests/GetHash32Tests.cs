/*
 * Runs the GetHash32 program's entry point inside the test process and expects it to return
 * string.GetHashCode of its single argument.
 */
using System.Reflection;
using Xunit;

namespace BackEnd.Tests
{
    public class GetHash32Tests
    {
        static int RunMain(params string[] args)
        {
            var main = Assembly.Load("GetHash32").EntryPoint;
            return (int)main.Invoke(null, new object[] { args });
        }

        [Fact]
        public void MainReturnsTheHashOfTheText()
        {
            Assert.Equal("abc".GetHashCode(), RunMain("abc"));
            Assert.Equal("another text".GetHashCode(), RunMain("another text"));
        }
    }
}
