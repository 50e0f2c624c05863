/*
 * Holds the array of news entries the server returned.
 */
using UnityEngine;
using Pellabex.Senso.Model.Net;

namespace Pellabex.Outpost.Model.Net
{
    public class NewsResponse
    {
        public NewsData[] News;
    }
}
