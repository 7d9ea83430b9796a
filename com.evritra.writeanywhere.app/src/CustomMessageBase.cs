using System.Collections.Generic;

namespace com.evritra.writeanywhere.app
{
    /// <summary>One line of a CustomMessageBox.</summary>
    public abstract class CustomMessageBase
    {
        public string Text { get; set; }
    }

    /// <summary>Plain text.</summary>
    public class CustomMessage : CustomMessageBase
    {
    }

    /// <summary>A link: Text is both what is shown and the address opened.</summary>
    public class CustomLink : CustomMessageBase
    {
    }

    /// <summary>A line made of text and links, in order.</summary>
    public class MultiCustomMessage : CustomMessageBase
    {
        public List<CustomMessageBase> Parts = new List<CustomMessageBase>();
    }
}
