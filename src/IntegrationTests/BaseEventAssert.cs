/*
 * Base for assertions about events. Subclasses subscribe and set IsEventRaised when their event
 * fires; otherwise the check fails with "Event was not raised".
 */
using NUnit.Framework;

namespace IntegrationTests
{
    public abstract class BaseEventAssert : BaseAssert, IEventAssert
    {
        public abstract void Subscribe();
        
        public abstract void Unsubscribe();
        
        protected bool IsEventRaised { get; set; }
        
        protected override void InternalPerformAssert()
        {
            Assert.IsTrue(IsEventRaised, "Event was not raised");
        }
    }
}
