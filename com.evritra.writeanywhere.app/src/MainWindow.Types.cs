/*
 * Declares the delegates and enumerations used by the main window and the update and recognition
 * code, plus one window method, DeleteAndConvert, that keeps the ink preview short. When a node's
 * line holds more words than maxWordsViewedInPreview, the method takes the oldest extra words,
 * erases their combined area through the page controller, passes them to ConvertText and logs an
 * OCR insert metric. None of the enums set explicit values, so each member takes its declaration
 * index.
 */
using com.evritra.utilities;
using com.evritra.utilities.writeit.metrics;
using ConstantsAndEnumerations = com.evritra.utilities.writeit.metrics.ConstantsAndEnumerations;
using com.evritra.writeanywhere;
using com.evritra.writeanywhere.app;
using com.evritra.writeanywhere.dravavel;
using com.evritra.writeanywhere.view;
using DevComponents.WPF.Controls;
using com.evritra.rallazo.pil.controller_engine;
using com.evritra.rallazo.pil.nodes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
namespace com.evritra.writeanywhere.app
{
	public delegate void ActionFinishedDelegate(System.Windows.Forms.Keys key, string text);
	public partial class MainWindow : Window, PageUpdateObserver
	{
		public delegate void OnApplicationUpdateMenuClick();
		public enum ONIONSKINSTATE
		{
			Closed,
			Normal,
			Fullscreen,
			Minimized
		}
		public enum RebuildAction
		{
			Unknown,
			FocusChange,
			WindowMove,
			ForegroundChange,
			Scroll,
			LocationMove,
			UnlockWorkstation,
			OSKisShowing,
			ChangedOrientation,
			IntitalState,
			OnLoad,
			IsIMEOn,
			EditBubbleJustDestroyed,
			OSKJumpiness,
			DismissOSK,
			TouchDown
		}
		/// <summary>
		/// Returns at once while _textEndsWithQuote is set, leaving _doubleSinglesList untouched.
		/// The node's grandparent is cast to NodeLayout, so n must sit two levels below a layout or
		/// the cast throws. The method is async but contains no await, so it runs synchronously.
		/// </summary>
		private async void DeleteAndConvert(Node n)
		{
			if (this._textEndsWithQuote)
			{
				return;
			}
			DesktopLogger.WriteLine("DeleteAndConvert(" + n.ToString() + ") entry");
			List<InkWord> list = ((NodeLayout)n.GetParent().GetParent()).GetWords();
			List<InkWord> words = new List<InkWord>();
			// Counts the words past the preview limit from the front of the list. For example, 7
			// words with a limit of 5 gives 2, so words 0 and 1 are converted. Zero or less
			// converts nothing.
			int convertCount = list.Count - this.maxWordsViewedInPreview;
			DesktopLogger.WriteLine("originalwordlist has " + list.Count + " items");
			DesktopLogger.WriteLine("convertCount = " + convertCount);
			if (convertCount > 0)
			{
				// Merges the words' bounding regions into one rectangle, so a single Delete call
				// erases them all.
				RectF accumulator = new RectF();
				for (int i = 0; i < convertCount; i++)
				{
					InkWord tempWord = list[i];
					accumulator.union(tempWord.GetBoundingRegion());
					words.Add(tempWord);
				}
				this.m_pageController.Delete(accumulator.getLeft(), accumulator.getBottom(), accumulator.getTop(), accumulator.getRight());
				DesktopLogger.WriteLine("Converting " + words.Count + " items");
				this.ConvertText(words);
				this.LogMetrics_InsertInkStrokes(ConstantsAndEnumerations.Metrics.InsertType.OCR, words.Count, this.BubbleStatus);
			}
			// Resets on every call that passes the quote check, whether or not any words were
			// converted.
			this._doubleSinglesList = new List<int>();
		}
	}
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
	public enum Direction
	{
		Left,
		Top,
		Right,
		Bottom
	}
}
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
