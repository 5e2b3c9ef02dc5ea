/*
 * Record exported to TypeScript by TypeGen that describes an RTSP stream, with a short text form
 * for display.
 */
using TypeGen.Core.TypeAnnotations;

namespace User.Interfaces.Models {
    [ExportTsInterface]
    public sealed record RTSPStreamInfo(
        string RelativeUrl,
        string Codec,
        int Bitrate,
        int? Width,
        int? Height,
        bool SuccessParsed
    ) {
        /// <summary>
        /// Width, Height and SuccessParsed are left out, so "cam1", "H264" and 2000 give "cam1:
        /// H264 (2000 kbit/s)".
        /// </summary>
        public override string ToString() => $"{RelativeUrl}: {Codec} ({Bitrate} kbit/s)";
    }
}
