/*
 * Contract for fetching news over RestSharp, either blocking or with a completion callback, plus
 * the target Uri.
 */
using System;
using RestSharp;

namespace SourceTree.Analytics
{
    public interface INewsClient
    {
        IRestResponse GetNews();
        void GetNewsAsync(Action<IRestResponse, RestRequestAsyncHandle> CheckNewsCompleted);
        Uri Uri { get; }
    }
}
