/*
 * Colors holds shared colour values, with Orange built from RGB 255, 84, 0. Product is a plain,
 * settable record of an in-app purchase item, kept in UserSettings.PurchasedProducts.
 */
using System;

using Xamarin.Forms;

namespace VelbeTro
{
    public static class Colors
    {
        public static readonly Color Orange = Color.FromRgb(255, 84, 0);
        public static readonly Color White = Color.White;
    }

    public class Product
    {
        public string Id { get; set; }
        public ProductType ProductType { get; set; }
        public int Quantity { get; set; }
        public string Description { get; set; }   
        public decimal Price { get; set; } 
        public string FormattedPrice { get; set; }
        public bool HasPurchased { get; set; }
        public DateTime PurchaseDate { get; set; }
    }
} 
