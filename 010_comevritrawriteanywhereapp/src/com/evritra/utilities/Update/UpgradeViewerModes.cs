// The same two enums stand in MainWindow.8.xaml.cs, which is not in the build yet: when it comes in,
// one of the two copies goes.
namespace com.evritra.writeanywhere.app
{
	public enum ControlType
	{
		Both,
		ApplicationUpdate,
		LanguageUpdate
	}
	public enum ControlMode
	{
		None,
		ConfirmationWithAutoUpdateCheck,
		InformationWithProgressIndication,
		InformationWithConfirmation,
		Information,
		Exception,
		LowMemoryWarning,
		CheckUpdate,
		DownLoadUpdate,
		RunUpdate
	}
}
