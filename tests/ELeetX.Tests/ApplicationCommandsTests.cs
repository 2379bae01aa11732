/*
 * Checks that ApplyCommand, with two page commands registered, runs only the one marked active,
 * and that it cannot execute once that one is made inactive.
 */
using IxdaBex.Core;
using Prism.Commands;
using Xunit;

namespace ELeetX.Tests
{
    public class ApplicationCommandsTests
    {
        [Fact]
        public void ApplyRunsOnlyTheActivePagesCommand()
        {
            var commands = new ApplicationCommands();
            int first = 0, second = 0;
            var firstPage = new DelegateCommand(() => first++) { IsActive = true };
            var secondPage = new DelegateCommand(() => second++);
            commands.ApplyCommand.RegisterCommand(firstPage);
            commands.ApplyCommand.RegisterCommand(secondPage);

            Assert.True(commands.ApplyCommand.CanExecute(null));
            commands.ApplyCommand.Execute(null);
            // (1, 0) traces the run: the active command's counter went to one while the inactive
            // command's counter stayed at zero.
            Assert.Equal((1, 0), (first, second));

            firstPage.IsActive = false;
            Assert.False(commands.ApplyCommand.CanExecute(null));
        }
    }
}
