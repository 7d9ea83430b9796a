// The same enum stands in MainWindow.8.xaml.cs, which is not in the build yet: when it comes in, one
// of the two copies goes.
namespace com.evritra.utilities
{
	public enum RecoEngine
	{
		Microsoft_Win_8,
		Microsoft_XP_Tablet,
		MyScript,
		Hanvon
	}
}
