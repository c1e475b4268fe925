/*
 * Lists the image formats the program reads and writes and maps each to its file extension through
 * an attribute on the enum field. InputImageFormats yields every Format value, and
 * OutputImageFormats is that same sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Core.Drawing
{
    public static class Image
    {
        [AttributeUsage(AttributeTargets.Field)]
        public class ImageFormatAttribute : Attribute
        {
            public ImageFormatAttribute(string extension)
            {
                Extension = extension;
            }

            /// <summary>
            /// With its dot.
            /// </summary>
            public string Extension { get; }
        }

        public enum Format
        {
            [ImageFormat(".bmp")]
            BMP,
            [ImageFormat(".jpg")]
            JPEG,
            [ImageFormat(".png")]
            PNG,
            [ImageFormat(".tif")]
            TIFF
        }

        /// <summary>
        /// The formats images are read from.
        /// </summary>
        public static IEnumerable<Format> InputImageFormats => Enum.GetValues(typeof(Format)).Cast<Format>();

        /// <summary>
        /// The formats cards are exported in.
        /// </summary>
        public static IEnumerable<Format> OutputImageFormats => InputImageFormats;

        /// <summary>
        /// Finds the enum field by the value's name and reads its ImageFormatAttribute, so PNG
        /// gives ".png"; every Format member therefore needs the attribute.
        /// </summary>
        public static string GetExtension(Format format) =>
            typeof(Format).GetRuntimeField(format.ToString()).GetCustomAttribute<ImageFormatAttribute>().Extension;
    }
}
