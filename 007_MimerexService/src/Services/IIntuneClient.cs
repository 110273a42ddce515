/*
 * An async contract for fetching Graph API data, either as raw response strings or as typed
 * sequences collected from paged responses. Every call takes a cancellation token. The string
 * calls come in sub-path, full-URL and rate-limit-retrying forms.
 */
using Azure.Identity;
using Microsoft.Extensions.Configuration;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Mimerex.Service.Exceptions;
using System.Net.Http.Headers;
using Mimerex.Service.Helpers;
using Mimerex.Service.Interfaces;
using System.Text.Json;
using System.Net.Http;
using Azure.Core;
using Microsoft.Identity.Client;
using Mimerex.Service.UnitOfWork;
using Mimerex.Service.Models.Intune;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using System.Threading;
using Azure.Core.Diagnostics;
using static Mimerex.API.Common.Model.Database.tblClass;

namespace Mimerex.Service.Services
{
    internal interface IIntuneClient
    {

        /// <summary>
        /// Takes a path relative to a base address rather than a full URL.
        /// </summary>
        Task<string> GetGraphApiResponseSubUrl(string subUrl, CancellationToken cancellationToken);
        Task<string> GetGraphApiResponse(string url, CancellationToken cancellationToken);
        Task<string> GetGraphApiResponseRetryRateLimit(string url, CancellationToken cancellationToken);

        Task<IEnumerable<T>> GetGraphPaginatedData<T>(string url, CancellationToken cancellationToken);
        /// <summary>
        /// The filter maps one sequence of T to another; whether it runs on each page or on the
        /// whole result is left to the implementation.
        /// </summary>
        Task<IEnumerable<T>> GetGraphPaginatedFilteredData<T>(string url, Func<IEnumerable<T>, IEnumerable<T>> filter, CancellationToken cancellationToken);
        
    }
}
