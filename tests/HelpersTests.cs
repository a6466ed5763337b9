/*
 * Round-trips a file through the form's Base64 helpers and converts a UTF-16 text file to the
 * system ANSI code page.
 */
using System.IO;
using System.Text;
using Xunit;

namespace ZenlaTix.Tests
{
	public class HelpersTests
	{
		[Fact]
		public void FilesGoToBase64AndBackAndUnicodeToAnsi()
		{
			string dir = Fixtures.NewFolder(), source = Path.Combine(dir, "source"), encoded = Path.Combine(dir, "b64"), decoded = Path.Combine(dir, "back");
			// Zero and high bytes check that the Base64 path keeps binary data exactly.
			byte[] data = { 0, 1, 2, 253, 254, 255, 65 };
			File.WriteAllBytes(source, data);
			using (ZenlaTix form = My.MyProject.Forms.ZenlaTix)
			{
				form.EncodeFile(source, encoded);
				Assert.Equal(form.EncodeByte(data), File.ReadAllText(encoded));
				form.DecodeFile(encoded, decoded);
				Assert.Equal(data, File.ReadAllBytes(decoded));
				Assert.Equal("Zenla", form.Decode(form.Encode("Zenla")));

				File.WriteAllText(source, "Ligne 1\r\nLigne 2", Encoding.Unicode);
				form.UNICODE_to_ANSI(source, Path.Combine(dir, "ansi"));
				// The converted file gains a line break after its last line.
				Assert.Equal("Ligne 1\r\nLigne 2" + System.Environment.NewLine, File.ReadAllText(Path.Combine(dir, "ansi"), Encoding.Default));
			}
		}
	}
}
