using Mimerex.API.CSharp.API;
using Mimerex.API.CSharp.Filters;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.DirectLinks;
using Mimerex.WebApp.Models.Tiles;
using Mimerex.WebApp.Models.Views;
using Microsoft.AspNetCore.Mvc;

namespace Mimerex.WebApp.Controllers.Common
{
    public partial class PersonController : Infrastructure.Controller
    {
    }
}
