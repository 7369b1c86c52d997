/*
 * Builds a test scenario as an ordered list of sub-steps through chained Append calls, then runs
 * those sub-steps in insertion order as a coroutine. After each sub-step it yields one extra
 * frame.
 */
using System.Collections;
using System.Linq;

namespace IntegrationTests.Scenarios
{
	using Steps;

	public class Scenario : TestStep
	{
		private readonly string _name;

		public Scenario(string name = null)
		{
			// With no name given, the scenario is named after its runtime type, so subclasses get
			// their own class name.
			_name = name ?? Extensions.CommonExtensions.GetRealTypeName(GetType());
		}

		public Scenario Append(IEnumerator subStep)
		{
			// A TestStep goes to the TestStep overload of AddSubStep, and any other enumerator
			// goes to the IEnumerator overload.
			if (subStep is TestStep testStep)
			{
				AddSubStep(testStep);
			}
			else
			{
				AddSubStep(subStep);
			}

			return this;
		}

		public Scenario Append(params IEnumerator[] subSteps)
		{
			foreach (var subStep in subSteps)
			{
				Append(subStep);
			}

			return this;
		}

		public IEnumerator[] GetSubSteps()
		{
			return SubSteps.ToArray();
		}

		/// <summary>
		/// Append(3) binds here and adds a frame wait, while Append(3f) binds to the float overload
		/// and adds a scaled-seconds wait.
		/// </summary>
		public Scenario Append(int frames)
		{
			Append(new YieldInstructions.WaitFrames(frames));
			return this;
		}

		public Scenario Append(float scaledSeconds)
		{
			Append(new YieldInstructions.WaitSeconds(scaledSeconds));
			return this;
		}

		protected override IEnumerator InternalExecute()
		{
			foreach (var subStep in SubSteps)
			{
				yield return subStep;
				// The extra null leaves one frame between consecutive sub-steps.
				yield return null;
			}
		}

		/// <summary>
		/// A child at index 2 named RunBattle prints as "&lt;parent text&gt; =&gt; #2 RunBattle",
		/// or just "#2 RunBattle" with no parent.
		/// </summary>
		public override string ToString() => (Parent == null ? string.Empty : $"{Parent} => ") + $"#{Index} {_name}";
	}
}
