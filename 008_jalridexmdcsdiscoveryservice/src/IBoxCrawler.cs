/*
 * Crawls a Box storage for one scan, using the given discovery worker.
 */
namespace jalridex.mdcs.discovery.service;

internal interface IBoxCrawler
{
    Task Crawl(Scan scan, IStorageDiscoveryWorker storageDiscoveryWorker, CancellationToken cancellationToken = default);
}
