/*
 * Builds deferred equality checks for integration test steps: the factory methods return IAssert
 * objects that compare an expected value with an actual value only when PerformAssert is called.
 * EqualAssert holds both sides as delegates, so an actual value given as a Func is read at
 * assertion time, while a plain object is captured when the assert is created. BaseAssert carries
 * the context set by Setup and, on failure, rethrows the NUnit error prefixed with a label naming
 * that context.
 */
using System;

namespace IntegrationTests
{
    using Data;
    using Extensions;
    using NUnit.Framework;
    using Object = UnityEngine.Object;
    using Environment = System.Environment;

    public static class Asserts
    {
        public static IAssert AreEqual(object expected, object actual)
        {
            return new EqualAssert(expected, actual);
        }

        public static IAssert AreEqual(object expected, Func<object> actual)
        {
            return new EqualAssert(expected, actual);
        }

        public static IAssert AssertLevel(int expectedLevel)
        {
            return new LevelAssert(expectedLevel);
        }

        private class LevelAssert : EqualAssert
        {
            /// <summary>
            /// The level is read from PlayerData only when the assert runs, so it reflects the
            /// level at that moment rather than when the step list was built.
            /// </summary>
            public LevelAssert(int expectedLevel) : base(expectedLevel, () => Singleton<PlayerData>.Instance.PlayerLevel)
            {
            }
        }

        private class EqualAssert : BaseAssert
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
                // A null delegate yields null through the null-conditional call; on a mismatch
                // Assert.AreEqual throws AssertionException, which PerformAssert rewraps.
                Assert.AreEqual(Expected?.Invoke(), Actual?.Invoke());
            }
        }

        private abstract class BaseAssert : IAssert
        {
            private string Id { get; set; } = string.Empty;
            private object Parent { get; set; }
            private int Index { get; set; }
            private bool IsPostAssert { get; set; }

            protected BaseAssert()
            {
            }

            public void Setup(object parent, int index, bool isPostAssert = false)
            {
                Parent = parent;
                Index = index;
                IsPostAssert = isPostAssert;
            }

            public void PerformAssert()
            {
                try
                {
                    InternalPerformAssert();
                }
                catch (AssertionException e)
                {
                    // The new exception's message starts with the label from ToString, and this
                    // assert is stored under the "Sender" key of its Data.
                    throw new AssertionException($"{this}{Environment.NewLine}{e.Message}") {Data = {["Sender"] = this}};
                }
            }

            protected abstract void InternalPerformAssert();

            public override string ToString()
            {
                // Example: with no parent, index 2 and isPostAssert false, the label is "preAssert
                // ^2 " followed by the type name from GetRealTypeName.
                string output = Parent == null ? string.Empty : $"{Parent} => ";
                if (IsPostAssert)
                {
                    output += "postAssert";
                }
                else
                {
                    output += "preAssert";
                }

                output += $" ^{Index} {GetType().GetRealTypeName()}";

                return output;
            }
        }
    }
}
