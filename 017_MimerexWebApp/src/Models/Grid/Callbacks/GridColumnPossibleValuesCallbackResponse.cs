/*
 * Gets the distinct values of one grid column and returns them as JSON. ExecuteAsync must run
 * before GetJson, because it fills Values. The values come from a select callback response that
 * the grid builds from the same callback model. For float-cell columns that send a precision, each
 * value is turned into a localized string.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Grid;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Models.Grid.Callbacks
{
    public class GridColumnPossibleValuesCallbackResponse : CallbackResponse
    {
        public IEnumerable<object> Values { get; private set; }

        public GridColumnPossibleValuesCallbackResponse(CallbackModel model, WebGrid grid) : base(model, grid) { }

        public override async Task ExecuteAsync()
        {
            Values = await GetPossibleValuesAsync();
        }

        private async Task<IEnumerable<object>> GetPossibleValuesAsync()
        {
            // With no base context, Values is null and no query runs.
            if (_ctx == null)
            {
                return null;
            }

            SelectCallbackResponse scr = _grid.GetSelectCallbackResponse(_model);
            await scr.ExecuteForPossibleValuesAsync();

            // Values are reformatted only when __columnDbType equals "Grid/Cells/FloatCell",
            // ignoring case, and a __columnPrecision entry exists. If the precision text is not an
            // integer, precision stays null but the values are still localized.
            if (AdditionalParameters != null && AdditionalParameters.ContainsKey("__columnDbType") && AdditionalParameters["__columnDbType"].Equals("Grid/Cells/FloatCell", StringComparison.CurrentCultureIgnoreCase))
            {
                if (AdditionalParameters.TryGetValue("__columnPrecision", out var precisionStr))
                {
                    int? precision = null;
                    if (int.TryParse(precisionStr, out var p))
                    {
                        precision = p;
                    }

                    scr.possibleValues = GetTransformedFloatValues(scr.possibleValues, precision);
                }
            }

            return scr.possibleValues;
        }

        private IEnumerable<object> GetTransformedFloatValues(IEnumerable<object> possibleValues, int? precision = null)
        {
            // Select is lazy, so each Value is rewritten only when the sequence is enumerated, for
            // example during serialization. Every element must expose a settable Value. It is read
            // as a double with invariant culture and written back as a localized string.
            return possibleValues.Select((dynamic p) =>
                {
                    if (p.Value != null)
                    {
                        p.Value = DoubleExtensions.ToLocalizedString(Convert.ToDouble((object)p.Value, System.Globalization.CultureInfo.InvariantCulture), precision);
                    }
                    return p;
                });
        }

        public override string GetJson()
        {
            return JsonConvert.SerializeObject(new
            {
                Uid = StateString,
                Data = Values,
                ViewNewNotSaved,
                AdditionalParameters,
                Callback
            });
        }
    }
}
