/*
 * Names a renderer's type and moves its state into a byte list, out of a byte array from an
 * offset, or out of text.
 */
using System.Collections.Generic;

namespace Dental.VisLibPP.Renderers;

public interface IJSONRenderer
{
	string GetTypeString();
	void SerializeToBinary(List<byte> bytes);
	void DeserializeFromBinary(byte[] bytes, int pos);
	void DeserializeFromText(string s);
}
