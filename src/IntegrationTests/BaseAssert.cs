/*
 * Wraps an assertion step so that a failure names the step that failed. Setup records an owner and
 * a position. PerformAssert runs the subclass check and rethrows any NUnit AssertionException with
 * this step's label prepended. The label takes in the owner's own ToString, so nested steps read
 * as a chain.
 */
using System;
using EventManager;
using Extensions;
using NUnit.Framework;

namespace IntegrationTests
{
    public abstract class BaseAssert : IAssert
    {
        private object Parent { get; set; }
        
        protected int Index { get; set; }
        
        public void Setup(object parent, int index)
        {
            Parent = parent;
            Index = index;
        }
        
        public void PerformAssert(string prefix = null)
        {
            // Only AssertionException is rewrapped; any other exception passes through unchanged.
            try
            {
                InternalPerformAssert();
            }
            catch (AssertionException ex)
            {
                var text = $"{this}{Environment.NewLine}{ex.Message}";
                
                if (!string.IsNullOrEmpty(prefix))
                {
                    text = $"{prefix} {text}";
                }

                // The new exception keeps the failing step in Data["Sender"] so a handler can
                // reach it.
                throw new AssertionException(text)
                {
                    Data =
                    {
                        ["Sender"] = this,
                    }
                };
            }
        }

        public override string ToString()
        {
            // Example: with no parent and Index 2, the label is "^2 " followed by the name that
            // GetRealTypeName returns.
            return (Parent == null ? string.Empty : $"{Parent} => ")
                   + $"^{Index} {GetType().GetRealTypeName()}";
        }

        protected abstract void InternalPerformAssert();
    }
}
