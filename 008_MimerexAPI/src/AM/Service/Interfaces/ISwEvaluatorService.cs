/*
 * Declares two members: clearing an image cache, and evaluating one detect id synchronously with a
 * cancellation token.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Common.Repository.Interfaces;
using System.Diagnostics;
using System.Collections.Concurrent;
using Mimerex.API.AM.Model.Detection.Software;
using Mimerex.API.Utils;
using Mimerex.API.AM.Service;

namespace Mimerex.API.AM.Service.Interfaces;

public interface ISwEvaluatorService
{
    void ClearImageCache();
    void EvaluateThreaded(int detectId, CancellationToken cancellationToken);
}
