/*
 * Events a downloader raises: Started carries a FeedHolder, Updated an UpdateResult, and Finished
 * passes only the raising instance.
 */
using Common.Core;
using System;

namespace Licensing
{
    public interface IDownloadEvents
    {
        event EventHandler<IDownloadEvents, FeedHolder> Started;

        event Action<IDownloadEvents> Finished;

        event EventHandler<IDownloadEvents, UpdateResult> Updated;
    }
}
