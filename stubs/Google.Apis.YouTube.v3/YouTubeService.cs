// Stand-in for the Google.Apis.YouTube.v3 package (not served here): Videos.List(part) with Id and
// ExecuteAsync, which GETs the YouTube Data API's videos resource and reads the members of its JSON
// that the app uses.
using System.Net.Http.Json;
using Google.Apis.YouTube.v3.Data;

namespace Google.Apis.YouTube.v3
{
    public class YouTubeService
    {
        public const string BaseUri = "https://www.googleapis.com/youtube/v3/";

        private readonly HttpClient http = new() { BaseAddress = new Uri(BaseUri) };

        public VideosResource Videos => new(http);

        public sealed class VideosResource(HttpClient http)
        {
            public ListRequest List(string part) => new(http, part);

            public sealed class ListRequest(HttpClient http, string part)
            {
                public string? Id { get; set; }

                public async Task<VideoListResponse> ExecuteAsync() =>
                    await http.GetFromJsonAsync<VideoListResponse>($"videos?part={Uri.EscapeDataString(part)}&id={Uri.EscapeDataString(Id ?? "")}")
                    ?? new VideoListResponse();
            }
        }
    }
}

namespace Google.Apis.YouTube.v3.Data
{
    public sealed class VideoListResponse
    {
        public IList<Video>? Items { get; set; }
    }

    public sealed class Video
    {
        public VideoSnippet? Snippet { get; set; }
        public VideoContentDetails? ContentDetails { get; set; }
    }

    public sealed class VideoSnippet
    {
        public ThumbnailDetails? Thumbnails { get; set; }
    }

    public sealed class ThumbnailDetails
    {
        public Thumbnail? Maxres { get; set; }
    }

    public sealed class Thumbnail
    {
        public string? Url { get; set; }
    }

    public sealed class VideoContentDetails
    {
        public string? Duration { get; set; }
    }
}
