/*
 * Contract for an asynchronous, cancellable sender of byte buffers that also holds disposable
 * resources.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.common;

public interface ITcpSender : IDisposable
{
    Task SendAsyncWithCancellation(byte[] data, int bytes, CancellationToken cancellationToken = default);
}
