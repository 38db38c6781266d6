/*
 * Boots to the menu, lands a new free game, and checks that half an hour of running moves the
 * sim's clock on while its units remain.
 */
using Brinetor;
using Example;
using Xunit;

namespace Brinetor.Tests
{
    public class StartTests : JobTests
    {
        [Fact]
        public void BootsToTheMenuThenANewFreeGameLandsAndTheSimSteps()
        {
            Game.Boot();
            Assert.Equal(GameManager.GameView.menu, GameManager.instance.gameView);

            Sim sim = Game.Landed();
            Assert.NotEmpty(sim.simData.units);
            // Read before running, so that a later date shows the sim actually stepped.
            System.DateTime landed = sim.simData.dateTime;
            Scene.RunHours(0.5);
            Assert.True(sim.simData.dateTime > landed);
            Assert.NotEmpty(sim.simData.units);
        }
    }
}
