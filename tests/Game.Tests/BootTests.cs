using Xunit;

namespace Game.Tests
{
    public class BootTests
    {
        [Fact]
        public void NewPlayerBootsToThePlayerMenuWithTheFirstTutorialDialog()
        {
            using (var game = TestGame.Start())
            {
                game.Boot();

                Assert.Equal(FirstTimeFlow.FlowState.Buy1, FirstTimeFlow.Instance.GetCurrentState());
                Assert.Contains("TutorialPopup(Clone)", game.Tree("PopupManager"));
            }
        }
    }
}
