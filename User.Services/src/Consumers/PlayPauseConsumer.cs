using Common.Messages;

using MassTransit;

using Microsoft.Extensions.Logging;

using User.Interfaces;
using User.Interfaces.Models;

namespace User.Services.Consumers
{
    internal sealed class PlayPauseConsumer : IConsumer<PlayPauseMessage>
    {
        /// <summary>
        /// The message is accepted and acknowledged without any action.
        /// </summary>
        public async Task Consume(ConsumeContext<PlayPauseMessage> context)
        {
        }
    }

}
