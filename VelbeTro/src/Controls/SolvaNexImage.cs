/*
 * Extends Image with tap, tag and parental-gate callbacks and two bindable properties.
 * ShouldDisposeImage signals that the image should be released, and StoryImageUri carries a story
 * path. DisposeImageIfNotNull only raises that flag on a non-null image.
 */
using System;
using Xamarin.Forms;

namespace VelbeTro.Controls
{
	public class SolvaNexImage : Image
	{
		public SolvaNexImage()
		{
			// Both default to false, so a new image is not a map location and reacts to touches.
			IsMapLocation = false;
			IgnoresTouches = false;
		}

		public static readonly BindableProperty ShouldDisposeImageProperty = BindableProperty.Create<SolvaNexImage, bool>(p => p.ShouldDisposeImage, false);

		public string ImageName { get;set; }
		public int Tag { get; set; } 
		public Action Tapped { get; set; }

		public bool IgnoresTouches{ get; set;}
		public bool IsMapLocation { get; set;}

		public Action ShowParentalGate { get; set;}
		public Action PostParentalGateAction { get; set;}

		public bool ShouldDisposeImage
		{
			get { return (bool)GetValue(ShouldDisposeImageProperty); }
			set { SetValue(ShouldDisposeImageProperty, value); }
		}

		public static readonly BindableProperty StoryImageUriProperty = BindableProperty.Create<SolvaNexImage, string>(p => p.StoryImageUri, "");

		public string StoryImageUri
		{
			get { return (string)GetValue(StoryImageUriProperty); }
			set { SetValue(StoryImageUriProperty, value); }
		}
	}

	public static class SolvaNexImageExtensions{
		/// <summary>
		/// As an extension method it can be called on a null reference, in which case it does
		/// nothing. It releases nothing itself and only sets ShouldDisposeImage to true.
		/// </summary>
		public static void DisposeImageIfNotNull(this SolvaNexImage item)
		{
			if (item != null)
			{
				item.ShouldDisposeImage = true;
			}
		}
	}
}
