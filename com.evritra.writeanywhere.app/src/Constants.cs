namespace com.evritra.writeanywhere.app
{
    public static class Constants
    {
        public static class Application
        {
            /// <summary>The product name: window and tray titles, and the folder under Evritra that holds its data.</summary>
            public const string Name = "WRITEit";
        }
    }
}
