using System.IO.Compression;
using System.Text.Json;
using Common;
using Microsoft.Extensions.Logging;
using User.Interfaces;
using User.Interfaces.Models;

namespace User.Services.Services
{
    public partial class PlaylistService
    {
        /// <summary>
        /// Renumbers Index to match array positions, editing the array in place, then logs entries
        /// whose file is missing without removing them.
        /// </summary>
        private void check(JPlaylistPointer[] ps)
        {
            for (int i = 0; i < ps.Length; ++i)
                ps[i] = ps[i] with { Index = i };

            for (int i = 0; i < ps.Length; ++i)
            {
                if (new FileInfo(Path.Combine(config.VideoLocation, $"{ps[i].Id}")).Exists == false)
                    logger.LogInformation("File {Id} not found", ps[i].Id);
            }
        }
    }
}
