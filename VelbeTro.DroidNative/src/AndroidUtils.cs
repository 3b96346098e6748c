/*
 * Static Android helpers. One pair stores and reads the purchased SKU list as a string set in the
 * private "MyApp" shared preferences. SetImage loads a bitmap into a SolvaNexNativeImage: it first
 * tries a drawable resource named after the file name, then decodes from an expansion content URI
 * or a file path. Both SetImage overloads share one static BitmapFactory.Options, and any
 * exception while loading is caught, leaving the view unchanged.
 */
using System;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.OS;
using System.Collections.Generic;
using Android.Graphics;
using Android.Util;
using Android.Net;
using System.Linq;
using Android.Media;

namespace VelbeTro.DroidNative
{
	public static class AndroidUtils
	{
		public static AndroidFileSystem FileSystem {get;set;}

		public static void SavePurchasedItemsToPersistence (Context context, List<string> items)
		{
			ISharedPreferencesEditor editor = context.GetSharedPreferences ("MyApp", FileCreationMode.Private).Edit ();
			// Commit writes synchronously, so the set is stored when this returns. Because the
			// list is stored as a set, its order and any duplicate SKUs are not kept.
			editor.PutStringSet ("PurchasedItems", items);
			editor.Commit ();
		}

		public static List<string> GetPurchasedItems (Context context)
		{
			// Returns an empty list when nothing has been saved. The order follows the stored set,
			// not the list that was saved.
			return new List<string> (context.GetSharedPreferences ("MyApp", FileCreationMode.Private).GetStringSet ("PurchasedItems", new List<string> () as ICollection<string>));
		}

        private static BitmapFactory.Options options = new BitmapFactory.Options();

		public static void SetImage (Context context, string image, SolvaNexNativeImage view, bool expansion = false)
		{
            try
            {
                // The text up to the first dot, lowercased, becomes the resource name:
                // "scrollPageBackground.jpg" gives "scrollpagebackground". A name with no dot
                // makes IndexOf return -1, so Substring throws and the catch returns.
                string imageName = image.Substring(0, image.IndexOf('.'));
                imageName = imageName.ToLower();
                // loads image from resources
                int resID = context.Resources.GetIdentifier(imageName, "drawable",
                                                            context.PackageName);
                // A name that matches no drawable gives 0, and the image is then loaded as an
                // expansion entry or a file.
                if (resID != 0)
                {
                    options.InScaled = true;
                    options.InSampleSize = 2;
                    var bitmap = BitmapFactory.DecodeResource(context.Resources, resID);
                    view.SetImageBitmap(bitmap);

                    view.IsResourceDrawable = false;
                }
                else
                {
                    options.InScaled = true;
                    options.InSampleSize = 2;
                    Bitmap bitmap = null;
                    // With expansion set, the image is read by name through the
                    // ZipFileContentProvider content URI. Otherwise image is a file path. Both
                    // decodes use the shared options, whose InSampleSize of 2 halves each
                    // dimension.
                    if (expansion)
                    {
                        var imageUri = Android.Net.Uri.Parse(string.Format("content://VelbeTro.DroidNative.ZipFileContentProvider/StoryImage/{0}", image));
                        using (var stream = context.ContentResolver.OpenInputStream(imageUri))
                            bitmap = BitmapFactory.DecodeStream(stream, null, options);
                    }
                    else
                    {
                        bitmap = BitmapFactory.DecodeFile(image, options);
                    }

                    view.SetImageBitmap(bitmap);
                    view.IsResourceDrawable = false;
                }
            }
            catch (Exception)
            {
            }
		}

        /// <summary>
        /// Same steps as the resource branch above, for a resource id the caller already knows.
        /// Failures are ignored.
        /// </summary>
        public static void SetImage(Context context, int resID, SolvaNexNativeImage view)
        {
            try
            {
                options.InScaled = true;
                options.InSampleSize = 2;
                    var bitmap = BitmapFactory.DecodeResource(context.Resources, resID);
                    view.SetImageBitmap(bitmap);
                    view.IsResourceDrawable = false;
            }
            catch (Exception)
            {
            }
        }


	}
}
