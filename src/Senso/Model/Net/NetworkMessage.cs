using UnityEngine;
using System.IO;
using System.Linq;

using Pellabex.Senso.Math;
using Pellabex.Senso.Model;

namespace Pellabex.Senso.Model.Net
{
	/// <summary>
	/// UDP data gram message format
	/// <code> BYTE: Magic 1 (0x01)<br/>BYTE: Protocol version (0x01)<br/>USHORT: Message code<br/>N BYTES: Message data </code>
	/// </summary>
	public static class NetworkMessage
	{
		public static BinaryWriter CreateMessage(GameUpdate update)
		{
			// Game updates go out without the magic and version bytes, so they start directly with
			// the message code.
			return CreateMessage((ushort)update.MessageCode, false);
		}
		public static BinaryWriter CreateMessage(ushort code, bool prefix = true)
		{
			// The writer owns a growable in-memory stream; GetMessageBytes relies on the base
			// stream being a MemoryStream.
			BinaryWriter writer = new BinaryWriter(new MemoryStream());
			if (prefix)
			{
				// Magic byte then protocol version byte, both 1, ahead of the code as laid out in
				// the class summary.
				writer.Write((byte)1);
				writer.Write((byte)1);
			}
			writer.Write(code);
			return writer;
		}

		public static byte[] GetMessageBytes(BinaryWriter writer)
		{
			// Copies the whole stream, including any prefix and the code, regardless of the
			// current position.
			return ((MemoryStream)writer.BaseStream).ToArray();
		}

	}
}
