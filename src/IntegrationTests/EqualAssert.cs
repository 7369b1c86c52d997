/*
 * Compares an expected and an actual value with NUnit's Assert.AreEqual. Both are held as
 * delegates, so a value can be read when the assert runs rather than when it is built.
 */
using System;
using NUnit.Framework;

namespace IntegrationTests
{
    public class EqualAssert : BaseSimpleAssert
    {
        private Func<object> Expected { get; }
        
        private Func<object> Actual { get; }
        
        public EqualAssert(object expected, object actual)
        {
            Expected = () => expected;
            Actual = () => actual;
        }
        
        public EqualAssert(object expected, Func<object> actual)
        {
            Expected = () => expected;
            Actual = actual;
        }

        public EqualAssert(Func<object> expected, Func<object> actual)
        {
            Expected = expected;
            Actual = actual;
        }

        protected override void InternalPerformAssert()
        {
            // A null delegate, possible only through the Func constructors, is compared as a null
            // value.
            Assert.AreEqual(Expected?.Invoke(), Actual?.Invoke());
        }
    }
}
