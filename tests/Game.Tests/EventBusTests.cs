/*
 * Checks the static EventManager inside a started test game. A listener attached for one event
 * type gets every send until it is detached. Matching goes by the generic type argument used at
 * the send call, not by the event's runtime type. A delayed send is delivered by the frame loop
 * once its delay has passed. Each test detaches its listener before the disposable from
 * TestGame.Start ends, so no listener outlives its test.
 */
using System.Collections.Generic;
using EngineStub;
using Xunit;

namespace Game.Tests
{
    public class EventBusTests
    {
        [Fact]
        public void AttachedListenerGetsSentEventsUntilDetached()
        {
            using (TestGame.Start())
            {
                var got = new List<RatingChangedEvent>();
                // The delegate is kept in a local so that the very instance passed to Attach is
                // the one later passed to Detach.
                EventManager.EventDelegate<RatingChangedEvent> listener = e => got.Add(e);
                EventManager.Attach(listener);
                EventManager.Send(new RatingChangedEvent { Rating = 7 });
                EventManager.Detach(listener);
                EventManager.Send(new RatingChangedEvent { Rating = 8 });

                // Only the send made between Attach and Detach, with rating 7, is expected; the
                // rating 8 send after Detach must not arrive.
                Assert.Equal(new[] { 7 }, got.ConvertAll(e => e.Rating));
            }
        }

        [Fact]
        public void ListenersAreMatchedOnTheTypeUsedAtSend()
        {
            using (TestGame.Start())
            {
                var purchases = 0;
                EventManager.EventDelegate<PurchaseEvent> listener = e => purchases++;
                EventManager.Attach(listener);
                // Here the type argument is inferred as BundlePurchaseEvent, so the PurchaseEvent
                // listener is expected not to fire. The explicit PurchaseEvent argument on the
                // next send does fire it, which gives the count of 1.
                EventManager.Send(new BundlePurchaseEvent());
                EventManager.Send<PurchaseEvent>(new BundlePurchaseEvent());
                EventManager.Detach(listener);

                Assert.Equal(1, purchases);
            }
        }

        [Fact]
        public void DelayedEventArrivesAfterItsDelayOnTheFrameLoop()
        {
            using (TestGame.Start())
            {
                var got = new List<float>();
                EventManager.EventDelegate<ConfigApplied> listener = e => got.Add(World.Time);
                EventManager.Attach(listener);
                var sentAt = World.Time;
                EventManager.SendDelayed(new ConfigApplied(), 0.5f);

                // After 0.4 of the 0.5 delay nothing has arrived; the further 0.3 (0.7 in total)
                // carries the clock past the delay.
                World.Run(0.4f);
                Assert.Empty(got);
                World.Run(0.3f);
                EventManager.Detach(listener);

                Assert.Single(got);
                // The window allows delivery on the frame that crosses the delay, up to one and a
                // half frame steps past 0.5.
                Assert.InRange(got[0] - sentAt, 0.5f, 0.5f + World.FrameStep * 1.5f);
                // No object named DelayedEventSender may remain once the delayed event has gone
                // out.
                Assert.Null(UnityEngine.GameObject.Find("DelayedEventSender"));
            }
        }
    }
}
