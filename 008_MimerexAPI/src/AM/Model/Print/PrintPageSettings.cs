/*
 * Holds print page layout with A4 portrait defaults: orientation, page size and margins in whole
 * millimetres, and a page-number flag. Three loaders fill it from different sources: LoadGlobal
 * reads a semicolon-terminated key=value string and throws on bad input; LoadFromREP reads JSON
 * after "page=" and returns false on failure; LoadFromHTML reads CSS @page rules or label-size
 * variables and also returns false on failure. Loaders assign fields one by one, so a failure
 * part-way can leave earlier fields already changed.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace Mimerex.API.AM.Model.Print
{
    /// <summary>
    /// Named "PrintPageSettings" to avoid conflict with System.Drawing
    /// </summary>
    public partial class PrintPageSettings
    {
        /// <summary>
        /// Singleline lets .* span lines inside the style block, and both values are required, so
        /// "size: 21cm 29.7cm" gives width "21cm" and height "29.7cm". A single value or a keyword
        /// size does not match.
        /// </summary>
        [GeneratedRegex(@"<style>.*@page\s*\w*\s*\{.*size:\s*(?<width>[0-9.]+(?:cm|pt|mm))\s+(?<height>[0-9.]+(?:cm|pt|mm)).*<\/style>", RegexOptions.IgnoreCase | RegexOptions.Singleline)]
        private static partial Regex CssSizeRegex();

        /// <summary>
        /// Groups follow CSS order (top, right, bottom, left) and need all four values, so a
        /// one-value shorthand such as "margin: 50.4pt" does not match and the margins are left
        /// unchanged.
        /// </summary>
        [GeneratedRegex(@"<style>.*@page.*\{.*margin:\s*(?<top>[0-9.]+(?:cm|pt|mm))\s+(?<right>[0-9.]+(?:cm|pt|mm))\s+(?<bottom>[0-9.]+(?:cm|pt|mm))\s+(?<left>[0-9.]+(?:cm|pt|mm)).*<\/style>", RegexOptions.IgnoreCase | RegexOptions.Singleline)]
        private static partial Regex CssMarginRegex();

        /// <summary>
        /// Used only when no CSS size matches. The number is taken as millimetres with no unit
        /// conversion.
        /// </summary>
        [GeneratedRegex(@"@AssetLabelWidthMm\s*=\s*(?<value>[0-9.]+)", RegexOptions.IgnoreCase)]
        private static partial Regex VariableWidthRegex();

        [GeneratedRegex(@"@AssetLabelHeightMm\s*=\s*(?<value>[0-9.]+)", RegexOptions.IgnoreCase)]
        private static partial Regex VariableHeightRegex();

        public enum OrientationType
        {
            Portrait = 0,
            Landscape = 1
        }

        public bool ShowPageNumbers { get; set; } = false;

        ///<summary>Landscape or Portrait</summary>
        public string Orientation { get => PageOrientation == OrientationType.Landscape ? "landscape" : "portrait"; set => PageOrientation = string.Equals(value, "landscape", StringComparison.OrdinalIgnoreCase) ? OrientationType.Landscape : OrientationType.Portrait; }
        /// <summary>
        /// JSON carries orientation through the string Orientation property. When deserializing,
        /// any value other than "landscape" (any case) becomes Portrait.
        /// </summary>
        [JsonIgnore]
        public OrientationType PageOrientation { get; set; }  = OrientationType.Portrait;
        /// <summary>
        /// Margins are in millimetres, like the size. LoadGlobal reads them in left, right, top,
        /// bottom order, which differs from the CSS order.
        /// </summary>
        public int MarginLeft { get; set; } = 10;
        public int MarginRight { get; set; } = 10;
        public int MarginTop { get; set; } = 15; 
        public int MarginBottom { get; set; } = 15;
        public int WidthMm { get; set; } = 210; // 8.27 inch, A4 width
        public int HeightMm { get; set; } = 297; // 11.69 inch, A4 height

        public void LoadGlobal(string pageSettings)
        {
            // Each pair must end with ';', so a final pair without one is ignored. The attribute
            // keeps any surrounding spaces, so " margins" falls to the default case and throws.
            // Example: "PageOrientation=landscape;Margins=5,5,10,10;PageNumbering=1;".
            Regex ra = new Regex(@"(?<attr>[^=]*)=(?<value>[^;]*);", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            
            var matches = ra.Matches(pageSettings);

            foreach (Match mt in matches)
            {
                string attr = mt.Groups["attr"].ToString();
                string val = mt.Groups["value"].ToString();

                switch (attr.ToLower())
                {
                    case "pageorientation":
                        switch (val.ToLower()) {
                            case "portrait":
                                PageOrientation = OrientationType.Portrait;
                                break;
                            case "landscape":
                                PageOrientation = OrientationType.Landscape;
                                break;
                            default:
                                throw new Exception($"Unknown page orientation '{val}'");
                        }
                        break;
                    case "margins":
                        // "10,10,15" gives three parts and throws. An empty part such as
                        // "10,,15,15" fails parsing below and reports its position i.
                        var margins = val.Split([',']);
                        if(margins.Length != 4)
                            throw new Exception("Bad number of margins. Margins must be array of four whole numbers separated by comma.");
                        else
                        {
                            // There are four margins to load
                            int i = 1;
                            foreach (string marg in margins)
                            {
                                var dblVal = 0;
                                if(!int.TryParse(marg, out dblVal))
                                    throw new Exception($"Margins must be whole numbers. Unknown number '{marg}' ({i}) in margins.");

                                switch (i)
                                {
                                    case 1:
                                        MarginLeft = dblVal;
                                        break;
                                    case 2:
                                        MarginRight = dblVal;
                                        break;
                                    case 3:
                                        MarginTop = dblVal;
                                        break;
                                    case 4:
                                        MarginBottom = dblVal;
                                        break;
                                }
                                i++;
                            }
                        }
                        break;
                    case "pagenumbering":
                        var intPageNumering = 0;
                        // Only 0 and 1 are accepted. Any other number or text throws.
                        if(!int.TryParse(val, out intPageNumering) || intPageNumering < 0 || intPageNumering > 1)
                        {
                            throw new Exception("PageNumbering value must be 0 or 1.");
                        }
                        if(intPageNumering == 1) {
                            ShowPageNumbers = true;
                        }
                        else
                        {
                            ShowPageNumbers = false;
                        }
                        break;
                    default:
                        throw new Exception($"Unknown page settings '{attr}'");
                }
            }
        }

        /// <summary>
        /// Convert pt or cm value to int in mm. Other wise throws exep.
        /// </summary>
        /// <param name="value">CSS value e.g. "29.7cm" or "841.8pt"</param>
        /// <returns></returns>
        /// <exception cref="NotSupportedException"></exception>
        private static int PtOrCmToMm(string value) 
        {
            // Results are truncated, not rounded: "29.7cm" becomes 297, "841.8pt" becomes 841.8 ×
            // 25.4 / 72 ≈ 296.97, so 296, and "12.9mm" becomes 12. Text like "1.2.3cm" passes the
            // regex but makes double.Parse throw.
            value = value.Trim().ToLowerInvariant();

            if (value.EndsWith("cm", StringComparison.OrdinalIgnoreCase))
                return (int)(double.Parse(value[..^2], CultureInfo.InvariantCulture) * 10.0);

            if (value.EndsWith("pt", StringComparison.OrdinalIgnoreCase))
                return (int)(double.Parse(value[..^2], CultureInfo.InvariantCulture) * (25.4 / 72.0));

            if (value.EndsWith("mm", StringComparison.OrdinalIgnoreCase))
                return (int)double.Parse(value[..^2], CultureInfo.InvariantCulture);

            throw new NotSupportedException("Unknown unit: " + value);
        }

        /// <summary>
        /// Loads the properties from the template.
        /// </summary>
        /// <param name="data">The template data.</param>
        /// <returns>True on success.</returns>
        public bool LoadFromREP(string data)
        {
            // Page
            if (data.Contains("page=", StringComparison.OrdinalIgnoreCase))
            {
                // Only the text between the first and second "page=" is used, and after trimming
                // it must be pure JSON, or deserialization throws and the method returns false.
                // Lowercasing is why the case-insensitive option below is needed.
                string all = data.ToLower().Split("page=")[1].Trim();
                try { 
                    // A fresh instance fills every property that is missing from the JSON with the
                    // class defaults. Copying all fields therefore resets missing values to A4 and
                    // the 10/15 mm margins rather than keeping the current ones. JSON "null" leads
                    // to a null dereference, which the catch turns into false.
                    var tmpPageSettings = System.Text.Json.JsonSerializer.Deserialize<PrintPageSettings>(all, new System.Text.Json.JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true
                    });

                    WidthMm = tmpPageSettings.WidthMm; // 8.27 inch, A4 width
                    HeightMm = tmpPageSettings.HeightMm; // 11.69 inch, A4 height

                    PageOrientation = tmpPageSettings.PageOrientation;

                    MarginTop = tmpPageSettings.MarginTop;
                    MarginLeft = tmpPageSettings.MarginLeft;
                    MarginRight = tmpPageSettings.MarginRight;
                    MarginBottom = tmpPageSettings.MarginBottom;

                    ShowPageNumbers = tmpPageSettings.ShowPageNumbers;
                    return true;
                } catch (Exception)
                {

                }
            }
            return false;
        }
        /// <summary>
        /// Loads the properties from the HTML template.
        /// </summary>
        /// <param name="data">The HTML template data.</param>
        /// <returns>True on success.</returns>
        public bool LoadFromHTML(string data)
        {
            // Exceptions from unit conversion are caught here. Any size or margin fields assigned
            // before the throw keep their new values.
            try
            {
                // Format is standard CSS, e.g. : @page { size: 4148pt 5834pt; margin: 50.4pt;}
                if (!ReadSizeFromCss(data) && !ReadSizeFromVariables(data))
                    return false;

                // Margins are optional. If they are absent, success is still reported and the
                // current margins stay as they were.
                ReadMarginsFromCss(data);

                return true;
            }
            catch (Exception)
            { } // Just return false

            return false;
        }

        private void ReadMarginsFromCss(string htmlData)
        {
            var marginMatch = CssMarginRegex().Match(htmlData);
            if (marginMatch.Success)
            {
                MarginLeft = PtOrCmToMm(marginMatch.Groups["left"].Value);
                MarginRight = PtOrCmToMm(marginMatch.Groups["right"].Value);
                MarginTop = PtOrCmToMm(marginMatch.Groups["top"].Value);
                MarginBottom = PtOrCmToMm(marginMatch.Groups["bottom"].Value);
            }
        }

        private bool ReadSizeFromVariables(string htmlData)
        {
            // A failed match yields an empty group value, which TryParse rejects. Both width and
            // height must be present before either is assigned.
            var wMatch = VariableWidthRegex().Match(htmlData);
            var hMatch = VariableHeightRegex().Match(htmlData);

            if(double.TryParse(wMatch.Groups["value"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double wValue) && double.TryParse(hMatch.Groups["value"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double hValue))
            {
                // Truncated to whole millimetres, so 50.8 becomes 50.
                WidthMm = (int)wValue;
                HeightMm = (int)hValue;
                return true;
            }
            return false;
        }

        private bool ReadSizeFromCss(string htmlData) { 
            // Check Size
            var sizeMatch = CssSizeRegex().Match(htmlData);
            if (sizeMatch.Success)
            {
                // If the height fails to convert and throws, WidthMm has already been overwritten.
                WidthMm = PtOrCmToMm(sizeMatch.Groups["width"].Value);
                HeightMm = PtOrCmToMm(sizeMatch.Groups["height"].Value);   
                return true;
            }
            return false;
        }
    }
}
