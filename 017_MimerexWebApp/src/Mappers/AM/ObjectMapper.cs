/*
 * Maps a MoveObjectModel to a MoveObjectViewModel with one Mapperly-generated method that copies
 * the members matching by name.
 */
using Mimerex.WebApp.Models.Objects;
using Mimerex.WebApp.ViewModels.AM;
using Riok.Mapperly.Abstractions;

namespace Mimerex.WebApp.Mappers.AM
{
    [Mapper]
    internal static partial class ObjectMapper
    {
        #region Mapping - MoveObjectModel => MoveObjectViewModel

        public static partial MoveObjectViewModel ToMoveObjectViewModel(this MoveObjectModel source);

        #endregion Mapping - MoveObjectModel => MoveObjectViewModel
    }
}
