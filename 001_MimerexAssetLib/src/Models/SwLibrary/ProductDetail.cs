/*
 * Plain holder for a product's name, type, producer and language as four settable strings.
 */
using System;

namespace Mimerex.Asset.Lib.Models.SwLibrary
{
    public class ProductDetail
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string Producer { get; set; }
        public string Language { get; set; }
    }
}
