using Mimerex.RestApi.Services.Common.Implementation;

namespace Mimerex.RestApi.Services.Addins.Implementation
{
    internal partial class OutlookAddinService : BaseService, IOutlookAddinService
    {
    }
}
