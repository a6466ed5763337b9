/*
 * Checks the window's buttons. Browsing for the input fills the folder, file name, guessed output
 * and filetemp fields, browsing for the output takes the chosen path, and Cancel disposes the
 * window.
 */
using System.IO;
using Xunit;

namespace ZenlaTix.Tests
{
	public class WindowTests
	{
		[Fact]
		public void BrowseSetsTheFileFieldsAndGuessesTheOutput()
		{
			string dir = Fixtures.NewFolder(), input = Path.Combine(dir, "REL[1].P7S"), output = Path.Combine(dir, "sortie.txt");
			File.WriteAllText(input, "");
			using (ZenlaTix form = My.MyProject.Forms.ZenlaTix)
			{
				using (new Answers(Answers.File(form.OpenDlg, input, 1)))
					Fixtures.Click(form.cmdBrowseInput);
				// REL[1].P7S gives REL for both the output and filetemp, with the bracket suffix
				// and extension removed.
				Assert.Equal((dir, "REL[1].P7S", "REL", "REL"), (form.chemin.Text, form.txtInputFile.Text, form.txtOutputFile.Text, form.filetemp.Text));
				using (new Answers(Answers.File(form.SaveDlg, output, 1)))
					Fixtures.Click(form.cmdBrowseOutput);
				Assert.Equal(output, form.txtOutputFile.Text);
			}
		}

		[Fact]
		public void CancelClosesTheWindow()
		{
			ZenlaTix form = My.MyProject.Forms.ZenlaTix;
			Fixtures.Click(form.cmdCancel);
			Assert.True(form.IsDisposed);
		}
	}
}
