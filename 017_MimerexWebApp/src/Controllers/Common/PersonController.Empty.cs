using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Microsoft.AspNetCore.Mvc;

namespace Mimerex.WebApp.Controllers.Common
{
    public partial class PersonController : Infrastructure.Controller
    {
    }
}
