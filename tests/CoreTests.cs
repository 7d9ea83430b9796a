using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.nodes;
using com.evritra.writeanywhere.Core;
using Xunit;

namespace WRITEit.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// Any two distinct non-zero handles do. The tests below rely on Window differing from
        /// Overlay and from zero.
        /// </summary>
        static readonly IntPtr Overlay = new IntPtr(1);
        static readonly IntPtr Window = new IntPtr(2);

        /// <summary>
        /// The app program defaults to the window's program. Only the frame-hosted apps below pass
        /// a different one.
        /// </summary>
        static TargetWindow Target(string windowClass, string title, string program, string appProgram = null)
        {
            return new TargetWindow(Window, Overlay, windowClass, title, program, appProgram ?? program);
        }

        [Fact]
        public void FormatJoinsPunctuationToTheWords()
        {
            // Spaces go before closing punctuation and after opening brackets, and "%" joins its
            // number.
            Assert.Equal("Hello, world! (see [this]) at 50%.", TextFormatter.Format("Hello , world ! ( see [ this ] ) at 50 % ."));
        }

        [Fact]
        public void TargetWindowTellsTheApplicationAndWhetherWRITEitWritesOverIt()
        {
            TargetWindow facebook = Target("Chrome_WidgetWin_1", "Facebook - Google Chrome", "chrome.exe");
            Assert.True(facebook.IsBrowser && facebook.IsChromeBrowser && facebook.IsFacebookPage);
            Assert.False(facebook.IsUniversalApp || facebook.IsOfficeTextbox);

            TargetWindow mail = Target("ApplicationFrameWindow", "Inbox - Mail", "ApplicationFrameHost.exe", "HxOutlook.exe");
            Assert.True(mail.IsUniversalApp && mail.IsWin10MailApp);
            Assert.False(mail.IsBrowser || mail.IsMetroApp);

            Assert.True(Target("WordPadClass", "Document - WordPad", "wordpad.exe").IsWordpad);
            TargetWindow notepad = Target("Notepad", "Untitled - Notepad", "notepad.exe");
            Assert.True(notepad.IsNotepad && notepad.IsSupported);
            Assert.True(Target("OpusApp", "Document1 - Word", "WINWORD.EXE").IsOfficeTextbox);
            Assert.True(Target("ApplicationFrameWindow", "Weather", "ApplicationFrameHost.exe", "Microsoft.Msn.Weather.exe").IsWeatherApp);
            // A Facebook title and a browser window class are not enough when the program is not a
            // browser.
            Assert.False(Target("MozillaWindowClass", "Facebook", "notes.exe").IsFacebookPage);

            // Not over the shell or WRITEit itself.
            Assert.False(Target("Shell_TrayWnd", "", "explorer.exe").IsSupported);
            // Shell hosts are refused whatever the title says, as the three titles below show.
            Assert.False(Target("Windows.UI.Core.CoreWindow", "Start", "StartMenuExperienceHost.exe").IsSupported);
            Assert.False(Target("Windows.UI.Core.CoreWindow", "Action center", "ShellExperienceHost.exe").IsSupported);
            Assert.False(Target("Windows.UI.Core.CoreWindow", "Jump List for Word", "ShellExperienceHost.exe").IsSupported);
            // A target whose handle equals the overlay's is WRITEit's own window.
            Assert.False(new TargetWindow(Overlay, Overlay, "HwndWrapper", "WRITEit", "WRITEit.exe", "WRITEit.exe").IsSupported);
            // A zero handle means there is no window under the pen.
            Assert.False(new TargetWindow(IntPtr.Zero, Overlay, "", "", "", "").IsSupported);
        }

        [Fact]
        public void InkBoundsTakeInEveryStrokeAndThePenWidth()
        {
            List<StrokeNode> strokes = new List<StrokeNode> { Stroke(10, 20, 50, 25), Stroke(40, 60, 90, 30) };
            // The points span x 10..90 and y 20..60, which is 80 by 40. The extra 1 each way comes
            // from the pen width, giving 81 by 41.
            Assert.Equal(new Size(81, 41), ClipboardFormatter.GetInkStrokeBoundingRegion(strokes));
            // An empty list gives a zero size rather than failing.
            Assert.Equal(new Size(0, 0), ClipboardFormatter.GetInkStrokeBoundingRegion(new List<StrokeNode>()));
        }

        /// <summary>
        /// Takes x,y pairs, so an odd count indexes past the end.
        /// </summary>
        static StrokeNode Stroke(params double[] xy)
        {
            Stroke stroke = new Stroke();
            for (int i = 0; i < xy.Length; i += 2)
            {
                stroke.AddStrokePoint(new StrokePoint(xy[i], xy[i + 1]));
            }
            return new StrokeNode(stroke, true);
        }

        [Fact]
        public async Task PushesInsertOneAfterAnother()
        {
            List<string> steps = new List<string>();
            TaskCompletionSource<bool> firstTyping = new TaskCompletionSource<bool>();
            // This replaces the Inserter on the shared instance, and the replacement stays after
            // the test.
            TextInsertionController.Instance.Inserter = async (words, reason, finalChar) =>
            {
                steps.Add("start " + words + " " + reason);
                // Only the first push is held back, so without queueing the second would start at
                // once.
                if (words == 1)
                {
                    await firstTyping.Task;
                }
                steps.Add("end " + words);
            };
            // The weekday values only serve as recognisable markers in the step text.
            Task first = TextInsertionController.Instance.PushOCRWordToTypeset(null, 1, DayOfWeek.Monday, DayOfWeek.Monday);
            Task second = TextInsertionController.Instance.PushOCRWordToTypeset(null, 2, DayOfWeek.Tuesday, DayOfWeek.Tuesday);
            // This gives an unqueued second push time to show up in steps before the check.
            await Task.Delay(50);
            Assert.Equal(new[] { "start 1 Monday" }, steps);
            firstTyping.SetResult(true);
            await Task.WhenAll(first, second);
            // "start 2" after "end 1" shows that the second push waited for the first.
            Assert.Equal(new[] { "start 1 Monday", "end 1", "start 2 Tuesday", "end 2" }, steps);
        }
    }
}
