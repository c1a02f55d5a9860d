/*
 * Holds at most one failed analytics batch for retry: first in memory, then, on Persist, in
 * EMauCache.bson inside the SourceTree data folder. Read prefers the in-memory batch and falls
 * back to the file; Clear drops both. EMauSubmissionService adds a batch after a failed post,
 * reads and clears the cache before each new submission, and persists it on stop, so a batch
 * survives a restart only if Stop ran first.
 */
using System;
using System.IO;
using Atlassian.AnalyticsService.Client.Model;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using SourceTree.Configuration;
using SourceTree.Logging;
using SourceTree.Utils;

namespace Sourcetree.Analytics.Emau
{
    public class EMauStorageService
    {
        private const string PersistentCacheFileName = "EMauCache.bson";
        /// <summary>
        /// Only one batch is kept: each Add replaces the previous one instead of merging with it.
        /// </summary>
        private Batch _memoryCache;
        private IConfigurationManager _configurationManager;

        private ILogger Logger { get; } = ApplicationLogging.CreateLogger<EMauStorageService>();
        public EMauStorageService(IConfigurationManager configurationManager)
        {
            if (configurationManager == null)
            {
                throw new ArgumentNullException(nameof(configurationManager));
            }

            _configurationManager = configurationManager;
        }
        /// <summary>
        /// Returns null on any read or format error, which callers treat the same as an absent
        /// cache.
        /// </summary>
        private Batch DeserializeCacheFile(string cacheFilePath)
        {
            try
            {
                // FileMode.Open throws if the file has vanished since the existence check; the
                // catch turns that into null.
                using (BsonReader reader = new BsonReader(new FileStream(cacheFilePath, FileMode.Open)))
                {
                    var serializer = new JsonSerializer();
                    return serializer.Deserialize<Batch>(reader);
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e, "Error deserializing");
                return null;
            }
        }

        private void SerializeCacheFile(string cacheFilePath, Batch batch)
        {
            try
            {
                // FileMode.Create truncates an existing file, so the file holds only the latest
                // persisted batch.
                using (BsonWriter writer = new BsonWriter(new FileStream(cacheFilePath, FileMode.Create)))
                {
                    var serializer = new JsonSerializer();
                    serializer.Serialize(writer, batch);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error serializing");
            }
        }

        private string GetCachedFilePath()
        {
            return FileHelper.CombinePath(_configurationManager.SourceTreeDataFolder, PersistentCacheFileName);
        }

        public void Add(Batch batch)
        {
            _memoryCache = batch;
        }

        public void Clear()
        {
            try
            {
                _memoryCache = null;
                string filePath = GetCachedFilePath();
                if (FileHelper.FileExists(filePath))
                {
                    FileHelper.DeleteFile(filePath);
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e, "Error clearing cache");
            }
        }

        /// <summary>
        /// The memory copy takes precedence over the file, and reading the file does not load it
        /// into memory, so each Read after a restart deserializes the file again until Add or Clear
        /// runs.
        /// </summary>
        public Batch Read()
        {
            if (_memoryCache != null)
            {
                return _memoryCache;
            }

            string filePath = GetCachedFilePath();
            if (FileHelper.FileExists(filePath))
            {
                return DeserializeCacheFile(filePath);
            }

            return null;
        }

        public void Persist()
        {
            if (_memoryCache == null)
            {
                return;
            }

            SerializeCacheFile(GetCachedFilePath(), _memoryCache);
        }
    }
}
