using Microsoft.VisualBasic.Devices;

namespace ZenlaTix.My
{
	//The program's My objects: the default instance of the form, and the computer of Visual Basic's runtime.
	internal static class MyProject
	{
		private static readonly Computer _Computer = new Computer();
		
		internal static Computer Computer {
			get { return _Computer; }
		}
		
		internal static class Forms
		{
			private static global::ZenlaTix.ZenlaTix _ZenlaTix;
			
			internal static global::ZenlaTix.ZenlaTix ZenlaTix {
				get {
					if (_ZenlaTix == null || _ZenlaTix.IsDisposed) {
						_ZenlaTix = new global::ZenlaTix.ZenlaTix();
					}
					return _ZenlaTix;
				}
			}
		}
	}
}
