/*
 * Reads video metadata and makes thumbnails by launching the ffprobe and ffmpeg executables stored
 * under Consts.Location. Read runs ffprobe with JSON output on a file and hands the captured text
 * to Parse, which validates it and builds an Mp4VideoInfo. Parse can also be given JSON obtained
 * elsewhere. GenerateThumbnail writes a .jpg beside the source, taking one frame with ffmpeg for
 * videos or resizing the image bytes for GIFs. Read and Parse catch exceptions and turn them into
 * failed Results.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Common;
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Logging;
using User.Interfaces.Models;

namespace User.Services.Helpers;

internal sealed class VideoInfoReader(ILogger<VideoInfoReader> logger)
{
	/// <summary>
	/// Member names are lowercase with underscores so that they match ffprobe's JSON keys directly,
	/// with no naming policy set.
	/// </summary>
	private record FFProbeResponse(FFProbeStream[] streams, FFProbeFormat format);
	
	private record FFProbeStream(
		string? codec_name,
		string? codec_type,
		int?    width,
		string? avg_frame_rate,
		string? r_frame_rate,
		int?    height,
		string? pix_fmt);
	
	private record FFProbeFormat(
		double? duration,
		int?    bit_rate);
	
	/// <summary>
	/// ffprobe writes duration and bit_rate as quoted strings, so these fields only deserialize if
	/// numbers may be read from strings.
	/// </summary>
	private static readonly JsonSerializerOptions jsonOptions = new()
	{
		NumberHandling = JsonNumberHandling.AllowReadingFromString
	};
	
	public Result<Mp4VideoInfo> Read(string fileName)
	{
		var startInfo = new ProcessStartInfo(Path.Combine(Consts.Location, "ffprobe.exe"),
										$"-v quiet -print_format json -show_format -show_streams \"{fileName}\"")
		{
			RedirectStandardOutput = true,
			RedirectStandardError  = false,
			UseShellExecute        = false,
			CreateNoWindow         = true,
		};

		try
		{
			using var process = new Process
			{
				StartInfo           = startInfo,
				EnableRaisingEvents = true,
			};
			process.Start();
			// ReadToEnd returns once ffprobe closes its standard output, and a process that has
			// still not exited after that is killed rather than waited on.
			string output = process.StandardOutput.ReadToEnd();

			if (!process.HasExited)
				process.Kill();
			
			return Parse(output);
		}
		catch(Exception ex)
		{
			return Result.Failure<Mp4VideoInfo>("Error running ffprobe: " + ex.Message);
		}
	}
	
	public Result<string> GenerateThumbnail(string fileName)
	{
		string thumbnailFileName = Path.ChangeExtension(fileName, "jpg");

		ProcessStartInfo startInfo;

		// The extension is lowercased first, so ".GIF" also skips ffmpeg and takes the resize path
		// below.
		if(Path.GetExtension(fileName).ToLowerInvariant() != ".gif")
		{
			// Set up ffmpeg process start info
			startInfo = new ProcessStartInfo(Path.Combine(Consts.Location,  "ffmpeg.exe"),
											$"-ss 00:00:02 -i \"{fileName}\" -frames:v 1 \"{thumbnailFileName}\"")
			{
				RedirectStandardOutput = false,
				RedirectStandardError  = false,
				UseShellExecute        = false,
				CreateNoWindow         = true,
			};

			logger.LogInformation("[{fileName}] Generating thumbnail", fileName);

			try
			{
				using var process = new Process
				{
					StartInfo           = startInfo,
					EnableRaisingEvents = true,
				};
				process.Start();
				process.WaitForExit();
				
				if(process.ExitCode != 0)
					logger.LogError("[{fileName}] Generating thumbnail failed: {message:X}h", fileName, process.ExitCode);
				
				// Only the file name is returned, without its directory.
				return process.ExitCode == 0
						   ? Path.GetFileName(thumbnailFileName)
						   : Result.Failure<string>($"Cannot generate thumbnail, code: {process.ExitCode:X}h");
			}
			catch(Exception ex)
			{
				logger.LogError("[{fileName}] Generating thumbnail failed: {message}", fileName, ex.Message);
				return Result.Failure<string>("Error running ffprobe: " + ex.Message);
			}
		}

		// A null result from the resize helper counts as failure, and in that case no file is
		// written.
		byte[]? resizedGif = ImageExtenders.ResizeImageIfRequired(File.ReadAllBytes(fileName), new Size(Consts.THUMB_WIDTH, Consts.THUMB_HEIGHT), logger);
		
		if(resizedGif == null)
			return Result.Failure<string>("Cannot generate thumbnail from GIF");

		File.WriteAllBytes(thumbnailFileName, resizedGif);
		logger.LogInformation("[{fileName}] Generating thumbnail from GIF", fileName);
		return Result.Success(Path.GetFileName(thumbnailFileName));
	}
	
	public Result<Mp4VideoInfo> Parse(string jsonFileContent)
	{
		try
		{
			var ffprobe = JsonSerializer.Deserialize<FFProbeResponse>(jsonFileContent, jsonOptions);

			if(ffprobe?.streams == null
			|| ffprobe.streams.Length == 0
			||ffprobe.format == null)
			{
				return Result.Failure<Mp4VideoInfo>("Invalid file: not found 'streams' or 'format'");
			}
			
			// Only the first stream whose type is "video" is used, and audio or other streams are
			// ignored.
			var videoStream = ffprobe.streams.FirstOrDefault(p => p.codec_type == "video");
			
			if(videoStream == null)
			{
				return Result.Failure<Mp4VideoInfo>("Invalid file: no 'video' stream found");
			}
			
			if(videoStream.width == null
			|| videoStream.height == null
			|| string.IsNullOrWhiteSpace(videoStream.pix_fmt)
			|| string.IsNullOrWhiteSpace(videoStream.codec_name)
			|| ffprobe.format.duration == null
			|| ffprobe.format.bit_rate == null)
			{
				return Result.Failure<Mp4VideoInfo>("Invalid file: missing video stream info");
			}

			// avg_frame_rate is preferred, and r_frame_rate is used only when it is null. An empty
			// value or "0/0" is not replaced and fails below.
			string? frameRateString = videoStream.avg_frame_rate ?? videoStream.r_frame_rate;

			if(string.IsNullOrWhiteSpace(frameRateString)
			|| frameRateString == "0/0")
			{
				return Result.Failure<Mp4VideoInfo>("Invalid file: missing frame rate info");
			}
			// The rate is a fraction. For example, "30000/1001" gives 30000.0 / 1001 ≈ 29.97 fps,
			// and the double cast below avoids integer division.
			string[] parts = frameRateString.Split('/', StringSplitOptions.RemoveEmptyEntries);

			if(parts.Length != 2
			|| !int.TryParse(parts[0], out int num)
			|| !int.TryParse(parts[1], out int den)
			|| den == 0)
			{
				return Result.Failure<Mp4VideoInfo>("Invalid file: invalid frame rate info: " + frameRateString);
			}
			
			// bit_rate is divided by 1024 in integer arithmetic, so 2,048,000 becomes 2000 and any
			// remainder is dropped.
			return new Mp4VideoInfo(TimeSpan.FromSeconds(ffprobe.format.duration.Value),
									  videoStream.width.Value,
									  videoStream.height.Value,
									  videoStream.codec_name,
									  videoStream.pix_fmt,
									  (double)num / den,
									  ffprobe.format.bit_rate.Value / 1024);
		}
		catch(Exception ex)
		{
			return Result.Failure<Mp4VideoInfo>("Error parsing: " + ex.Message);
		}
	}
}
