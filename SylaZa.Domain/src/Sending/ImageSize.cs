using System.Buffers.Binary;
using System.Globalization;
using System.Xml;

namespace SylaZa.Domain.Sending;

/// <summary>
/// The pixel dimensions of an image: as much of its header as telling JPEG, PNG, GIF,
/// BMP, ICO, WebP, and SVG apart takes, and as much SVG as its root `width`, `height`,
/// and `viewBox` attributes say.
/// </summary>
/// <remarks>
/// No CLR image decoder will do for the desktop: `Image.FromStream`, ImageSharp and
/// SkiaSharp all bring native image libraries, and none of them reaches the bitmaps
/// Windows never registered a codec for. The headers PNG, GIF, JPEG, BMP, ICO, and WebP
/// put their dimensions at are fixed, and so is the whole of SVG apart from attribute
/// syntax: the formats Windows and the WebView both render inline are the ones read.
/// Anything else reads as unknown — `width`/`height` stay off the part.
/// </remarks>
/// <param name="Width">In pixels</param>
/// <param name="Height">In pixels</param>
public sealed record ImageSize(int Width, int Height) {
	/// <summary>Strict: no network, no entities, no comments to find a header in</summary>
	private static readonly XmlReaderSettings Strict = new() {
		DtdProcessing = DtdProcessing.Prohibit,
		XmlResolver = null,
		IgnoreComments = true,
		IgnoreProcessingInstructions = true,
		IgnoreWhitespace = true,
	};

	/// <summary>
	/// The dimensions of an image already sniffed to one of the seven types HTML inlines,
	/// from nothing beyond its own bytes; `null` for any type this does not read, and for
	/// a header that cannot be read from what arrived
	/// </summary>
	public static ImageSize? Of(string imageType, ReadOnlySpan<byte> body) => imageType switch {
		"image/png" => OfPng(body),
		"image/gif" => OfGif(body),
		"image/jpeg" => OfJpeg(body),
		"image/bmp" => OfBmp(body),
		"image/x-icon" => OfIcon(body),
		"image/webp" => OfWebp(body),
		"image/svg+xml" => OfSvg(body),
		_ => null,
	};

	/// <summary>Non-negative and inside an <see cref="Int32"/>; anything else is a header that does not describe an image</summary>
	private static ImageSize? Sized(long width, long height) =>
		width is <= 0 or > int.MaxValue || height is <= 0 or > int.MaxValue ? null : new ImageSize(
			(int)width, (int)height);

	/// <summary>The signature, then the IHDR chunk's own type and length before its dimensions</summary>
	private static ImageSize? OfPng(ReadOnlySpan<byte> body) =>
		body.Length < 24 || !body.Slice(12, 4).SequenceEqual("IHDR"u8) ? null : Sized(
			BinaryPrimitives.ReadUInt32BigEndian(body[16..]), BinaryPrimitives.ReadUInt32BigEndian(body[20..]));

	/// <summary>The GIF89a magic (also 87a), then the logical screen's dimensions</summary>
	private static ImageSize? OfGif(ReadOnlySpan<byte> body) =>
		body.Length < 10 || !body[..3].SequenceEqual("GIF"u8) ? null : Sized(
			BinaryPrimitives.ReadUInt16LittleEndian(body[6..]), BinaryPrimitives.ReadUInt16LittleEndian(body[8..]));

	/// <summary>A BITMAPINFOHEADER's signed dimensions, taken absolute; the height is negative for a top-down bitmap</summary>
	private static ImageSize? OfBmp(ReadOnlySpan<byte> body) =>
		body.Length < 26 || !body[..2].SequenceEqual("BM"u8) ? null : Sized(
			Math.Abs((long)BinaryPrimitives.ReadInt32LittleEndian(body[18..])), Math.Abs(
				(long)BinaryPrimitives.ReadInt32LittleEndian(body[22..])));

	/// <summary>The ICONDIR and its first ICONDIRENTRY; each axis stored as zero means 256</summary>
	private static ImageSize? OfIcon(ReadOnlySpan<byte> body) {
		// Both reserved bytes are zero, and the type is 1 for an icon or 2 for a cursor. Only the
		// first directory entry is read, even when more images follow.
		if (body.Length < 8 || body[0] != 0 || body[1] != 0 || body[2] is not 1 and not 2) return null;
		// A byte can hold at most 255, so a stored 0 stands for 256.
		var width = body[6] != 0 ? body[6] : 256;
		var height = body[7] != 0 ? body[7] : 256;
		return Sized(width, height);
	}

	/// <summary>The JPEG segments after the SOI, to the first frame header (start of frame, 0xC0–0xCF less DHT, JPG, and DAC) that its marker segment lets them reach</summary>
	private static ImageSize? OfJpeg(ReadOnlySpan<byte> body) {
		bool IsFrame(byte marker) => marker is >= 0xC0 and <= 0xCF and not 0xC4 and not 0xC8 and not 0xCC;

		if (body.Length < 4 || body[0] != 0xFF || body[1] != 0xD8) return null;
		var offset = 2;
		// Four bytes are needed to read a marker and its segment length.
		while (offset + 4 <= body.Length) {
			// a marker segment starts on an FF; anything else is marker interleaving this does not read
			if (body[offset] != 0xFF) return null;
			var marker = body[offset + 1];
			// A run of FF bytes before a marker is fill. Stepping one byte moves on to the real
			// marker.
			if (marker == 0xFF) {
				offset++;
				continue;
			}

			// every marker segment from here is length-prefixed, length counting itself
			var length = BinaryPrimitives.ReadUInt16BigEndian(body[(offset + 2)..]);
			if (IsFrame(marker)) {
				// after the length and sample precision, the frame's height then width
				if (offset + 9 > body.Length) return null;
				return Sized(
					BinaryPrimitives.ReadUInt16BigEndian(body[(offset + 7)..]), BinaryPrimitives.ReadUInt16BigEndian(
						body[(offset + 5)..]));
			}

			// The length counts its own two bytes but not the FF and marker byte, hence the extra
			// 2. An APP0 at offset 2 with length 16 puts the next marker at offset 20.
			offset += 2 + length;
		}

		return null;
	}

	/// <summary>The RIFF then its WEBP form, and the dimensions its first chunk — VP8X, VP8 or VP8L — keeps before the image data; dimension fields hold the dimension less one</summary>
	private static ImageSize? OfWebp(ReadOnlySpan<byte> body) {
		// Reads three bytes, least significant first.
		long ReadUInt24(ReadOnlySpan<byte> bytes) => bytes[0] | ((long)bytes[1] << 8) | ((long)bytes[2] << 16);

		// Twenty bytes cover the RIFF header, the form type and the first chunk's tag and size.
		if (body.Length < 20 || !body[..4].SequenceEqual("RIFF"u8) || !body[8..12].SequenceEqual("WEBP"u8))
			return null;
		var chunk = body.Slice(12, 4);
		if (chunk.SequenceEqual("VP8X"u8) && body.Length >= 30)
			return Sized(1L + ReadUInt24(body[24..]), 1L + ReadUInt24(body[27..]));
		if (chunk.SequenceEqual("VP8 "u8) && body.Length >= 30)
			return Sized(
				// the top two bits hold the scaling flags
				BinaryPrimitives.ReadUInt16LittleEndian(body[26..]) & 0x3FFF, BinaryPrimitives
					.ReadUInt16LittleEndian(body[28..]) & 0x3FFF);
		if (chunk.SequenceEqual("VP8L"u8) && body.Length >= 25) {
			// The byte at 20 is the VP8L signature byte. The next 28 bits hold the width less one,
			// then the height less one, 14 bits each.
			var word = BinaryPrimitives.ReadUInt32LittleEndian(body[21..]);
			return Sized(1L + (word & 0x3FFF), 1L + ((word >> 14) & 0x3FFF));
		}

		return null;
	}

	/// <summary>The root element's width and height, px where given; otherwise the viewBox's third and fourth numbers</summary>
	private static ImageSize? OfSvg(ReadOnlySpan<byte> body) {
		try {
			// The body is decoded as UTF-8 whatever its declared encoding says. Malformed XML, and
			// any DOCTYPE (which `Strict` prohibits), raises an XmlException and so gives null.
			using var reader = XmlReader.Create(new StringReader(System.Text.Encoding.UTF8.GetString(body)), Strict);
			// MoveToContent skips the XML declaration, so a leading `<?xml ...?>` still leaves the
			// reader on the root element.
			if (reader.MoveToContent() != XmlNodeType.Element || reader.LocalName != "svg") return null;
			var width = Pixels(reader.GetAttribute("width"));
			var height = Pixels(reader.GetAttribute("height"));
			// Both attributes have to read as pixels. If either is missing, a percentage or in
			// some other unit, the viewBox is used instead.
			if (width != null && height != null)
				return Sized((long)Math.Round(width.Value), (long)Math.Round(height.Value));
			var parts = (reader.GetAttribute("viewBox") ?? "").Split(
				[ ' ', ',', '\t', '\n', '\r' ], StringSplitOptions.RemoveEmptyEntries);
			// Sizes are rounded to the nearest integer, so a 10.6 by 20.2 viewBox gives 11 by 20.
			// Math.Round rounds halves to even, so 0.5 becomes 0, which Sized rejects.
			return parts.Length == 4
				&& double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out var w)
				&& double.TryParse(parts[3], NumberStyles.Float, CultureInfo.InvariantCulture, out var h)
					? Sized((long)Math.Round(w), (long)Math.Round(h)) : null;
		} catch (XmlException) {
			return null;
		}
	}

	/// <summary>A CSS length taken at face value where it is unit-less or in px; anything else is not a positive pixel size</summary>
	private static double? Pixels(string? length) {
		var trimmed = length?.Trim();
		if (trimmed == null) return null;
		// "12px" and "12" both give 12. "50%" or "3em" fail to parse and give null.
		if (trimmed.EndsWith("px", StringComparison.OrdinalIgnoreCase)) trimmed =
			trimmed[..^2];
		return double.TryParse(trimmed, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) && value > 0
			? value : null;
	}
}
