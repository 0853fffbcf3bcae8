/*
 * Turns design, control, message and media keys into compact URL-safe strings and back again. Each
 * encoder uses a BinaryWriter to write a four-byte header from the What enum and then the key's
 * fields in a fixed order, and Base64Url-encodes the bytes. The matching decoder reverses the
 * Base64Url step, rejects any other header and reads the fields back in the same order. The field
 * order is the format, so each encoder and its decoder must change together.
 */
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;

namespace ZenroRo.Elite.TotalClient.DesignCollectionsV2.EditorV2;

public static class Encoders
{
	/// <summary>
	/// Header tags that tell the four layouts apart. Each encoder writes the literal equal to its
	/// member, so a key of one kind fails to decode as another.
	/// </summary>
	private enum What
	{
		Design = 2027076668,
		Control = 535874255,
		Message = 1095111086,
		Media = 2041592653
	}

	/// <summary>
	/// Layout: Message header, then UUID and hash as length-prefixed strings, then the control and
	/// message ordinals as four-byte ints, then the message type as a single byte.
	/// </summary>
	public static string EncodeDesignControlMessageKey(IDesignControlMessageCompositeKey key)
	{
		using MemoryStream memoryStream = new MemoryStream();
		using (BinaryWriter sw = new BinaryWriter(memoryStream))
		{
			sw.Write(1095111086);
			sw.Write(key.DesignKey.DesignCollectionUUID);
			sw.Write(key.DesignKey.DesignCollectionHash);
			sw.Write(key.ControlKey.Ordinal);
			sw.Write(key.MessageKey.Ordinal);
			// Only the low eight bits of the message type are kept, and the decoder reads back
			// exactly one byte.
			sw.Write((byte)key.MessageKey.MessageType);
			// Flushing puts the writer's buffered bytes into the stream before ToArray copies
			// them, and the copy is taken before the using block disposes the writer.
			sw.Flush();
			memoryStream.Flush();
			byte[] bytes = memoryStream.ToArray();
			return Microsoft.AspNetCore.WebUtilities.Base64UrlTextEncoder.Encode(bytes);
		}
	}

	public static IDesignControlMessageCompositeKey DecodeDesignControlMessageKey(string data)
	{
		using MemoryStream stream = new MemoryStream(Microsoft.AspNetCore.WebUtilities.Base64UrlTextEncoder.Decode(data));
		using BinaryReader sw = new BinaryReader(stream);
		// Input too short for the header or for any later field makes BinaryReader throw
		// EndOfStreamException rather than the error below.
		What header = (What)sw.ReadInt32();
		if (header != What.Message)
		{
			// A tag that matches no member has no enum name, so the message shows its raw number.
			throw new InvalidOperationException($"Invalid data bad header expecting {What.Message} got {header}");
		}
		string designCollectionUUID = sw.ReadString();
		string designCollectionHash = sw.ReadString();
		int controlOrdinal = sw.ReadInt32();
		int messageOrdinal = sw.ReadInt32();
		MessageTypes messageType = (MessageTypes)sw.ReadByte();
		return new DesignControlMessageCompositeKeyDTOV2
		{
			DesignKey = new DesignKeyDTO(designCollectionUUID, designCollectionHash),
			ControlKey = new ControlKeyDTO(controlOrdinal),
			MessageKey = new MessageKeyDTO(messageOrdinal, messageType)
		};
	}

	/// <summary>
	/// Layout: Media header, then UUID, path and hash as strings, then width and height.
	/// </summary>
	internal static string EncodeMediaUUID(string DesignCollectionUUID, string elitepath, ISize rect, string mediahash)
	{
		using MemoryStream memoryStream = new MemoryStream();
		using (BinaryWriter sw = new BinaryWriter(memoryStream))
		{
			sw.Write(2041592653);
			sw.Write(DesignCollectionUUID);
			sw.Write(elitepath);
			sw.Write(mediahash);
			sw.Write(rect.Width);
			sw.Write(rect.Height);
			sw.Flush();
			memoryStream.Flush();
			byte[] bytes = memoryStream.ToArray();
			return Microsoft.AspNetCore.WebUtilities.Base64UrlTextEncoder.Encode(bytes);
		}
	}

	internal static EncodedMediaUUIDDTO DecodedMediaUUID(string data)
	{
		using MemoryStream stream = new MemoryStream(Microsoft.AspNetCore.WebUtilities.Base64UrlTextEncoder.Decode(data));
		using BinaryReader sw = new BinaryReader(stream);
		What header = (What)sw.ReadInt32();
		if (header != What.Media)
		{
			throw new InvalidOperationException($"Invalid data bad header expecting {What.Media} got {header}");
		}
		string designCollectionUUID = sw.ReadString();
		string elitePath = sw.ReadString();
		// The hash is read before the size because the encoder writes it before width and height.
		string hash = sw.ReadString();
		SizeDTO rect = new SizeDTO
		{
			Width = sw.ReadInt32(),
			Height = sw.ReadInt32()
		};
		return new EncodedMediaUUIDDTO(designCollectionUUID, elitePath, rect, hash);
	}

	public static string EncodeDesignControlKey(IDesignControlCompositeKey key)
	{
		// This encoder rejects a null key with ArgumentNullException before any bytes are written.
		if (key == null)
		{
			throw new ArgumentNullException("key");
		}
		using MemoryStream memoryStream = new MemoryStream();
		using (BinaryWriter sw = new BinaryWriter(memoryStream))
		{
			sw.Write(535874255);
			sw.Write(key.DesignKey.DesignCollectionUUID);
			sw.Write(key.DesignKey.DesignCollectionHash);
			sw.Write(key.ControlKey.Ordinal);
			sw.Flush();
			memoryStream.Flush();
			byte[] bytes = memoryStream.ToArray();
			return Microsoft.AspNetCore.WebUtilities.Base64UrlTextEncoder.Encode(bytes);
		}
	}

	public static IDesignControlCompositeKey DecodeDesignControlKey(string data)
	{
		using MemoryStream stream = new MemoryStream(Microsoft.AspNetCore.WebUtilities.Base64UrlTextEncoder.Decode(data));
		using BinaryReader sw = new BinaryReader(stream);
		What header = (What)sw.ReadInt32();
		if (header != What.Control)
		{
			throw new InvalidOperationException($"Invalid data bad header expecting {What.Control} got {header}");
		}
		string designCollectionUUID = sw.ReadString();
		string designCollectionHash = sw.ReadString();
		int controlOrdinal = sw.ReadInt32();
		return new DesignControlCompositeKeyDTOV2
		{
			DesignKey = new DesignKeyDTO(designCollectionUUID, designCollectionHash),
			ControlKey = new ControlKeyDTO(controlOrdinal)
		};
	}

	/// <summary>
	/// Shortest layout: a Design header followed by the UUID and hash. The same pair also opens the
	/// control and message layouts, each behind its own header.
	/// </summary>
	public static string EncodeDesignKey(IDesignCompositeKey key)
	{
		using MemoryStream memoryStream = new MemoryStream();
		using (BinaryWriter sw = new BinaryWriter(memoryStream))
		{
			sw.Write(2027076668);
			sw.Write(key.DesignKey.DesignCollectionUUID);
			sw.Write(key.DesignKey.DesignCollectionHash);
			sw.Flush();
			memoryStream.Flush();
			byte[] bytes = memoryStream.ToArray();
			return Microsoft.AspNetCore.WebUtilities.Base64UrlTextEncoder.Encode(bytes);
		}
	}

	public static IDesignCompositeKey DecodeDesignKey(string data)
	{
		using MemoryStream stream = new MemoryStream(Microsoft.AspNetCore.WebUtilities.Base64UrlTextEncoder.Decode(data));
		using BinaryReader sw = new BinaryReader(stream);
		What header = (What)sw.ReadInt32();
		if (header != What.Design)
		{
			throw new InvalidOperationException($"Invalid data bad header expecting {What.Design} got {header}");
		}
		string dUUID = sw.ReadString();
		string designCollectionHash = sw.ReadString();
		return new DesignCompositeKeyDTOV2
		{
			DesignKey = new DesignKeyDTO(dUUID, designCollectionHash)
		};
	}

	/// <summary>
	/// Holds the decoded media fields, and Rect carries the width and height read back as ints.
	/// </summary>
	internal record EncodedMediaUUIDDTO(string DesignCollectionUUID, string ElitePath, SizeDTO Rect, string Hash);
}
