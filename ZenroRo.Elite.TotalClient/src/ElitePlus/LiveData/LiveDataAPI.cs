/*
 * Fetches news, stock and weather feeds over HTTP GET from one configured endpoint and turns the
 * XML replies into response DTOs. Each Get method follows the same path: build the URL with
 * CreateUrl, send it, throw on a non-2xx status, read the body, and deserialize it with
 * XmlSerializer into that feed's ElitePILiveData class. Inside the try block, an
 * InvalidOperationException, such as XmlSerializer raises for XML that does not match, is rethrown
 * as LiveDataInvalidCustomerIdException. Stock and weather replies are caret-delimited key/value
 * strings split by ParseLiveDataResponse. News replies also yield a source name and the raw inner
 * markup of Line1.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using ZenroRo.Elite.TotalClient.Abstractions.ElitePlus.LiveData;
using ZenroRo.Elite.TotalClient.ElitePlus.LiveData;

namespace ZenroRo.Elite.TotalClient.ElitePlus.LiveData
{
    public class LiveDataAPI : ILiveDataAPI
    {
        private readonly string _url;
        private readonly HttpClient _httpClient;

        /// <summary>
        /// The HttpClient is supplied by the caller and is never disposed here; the URL must be
        /// non-empty because every request is built from it.
        /// </summary>
        public LiveDataAPI(HttpClient httpClient, string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                throw new System.ArgumentException("URL cannot be null or empty.", nameof(url));
            }

            _httpClient = httpClient ?? throw new System.ArgumentNullException(nameof(httpClient));
            _url = url;
        }

        public async Task<LiveDataNewsResponseDTO> GetNewsDataAsync(string subscriptionAccessToken, NewsFeedType feedType)
        {
            // The feed code is "n" followed by the enum's numeric value, so a feedType whose value
            // is 3 requests "n3".
            string url = CreateUrl(_url, subscriptionAccessToken, $"n{(int)feedType}");

            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url);

            HttpResponseMessage response = await _httpClient.SendAsync(request);

            response.EnsureSuccessStatusCode();  // Throws HttpRequestException for non-2xx status codes

            string? xmlString = await response.Content.ReadAsStringAsync()
                ?? throw new InvalidOperationException("Received null content from the HTTP response.");

            using (StringReader reader = new StringReader(xmlString))
            {
                // The null-content check above sits outside this try block, so its
                // InvalidOperationException reaches the caller unconverted.
                try
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(NewsFeed.ElitePILiveData));

                    NewsFeed.ElitePILiveData? result = serializer.Deserialize(reader) as NewsFeed.ElitePILiveData;

                    ArgumentNullException.ThrowIfNull(result);

                    // The body is parsed a second time with XElement, because the serializer
                    // classes keep only Line1's text nodes and news items, not its raw inner
                    // markup.
                    XElement doc = XElement.Parse(xmlString);
                    XElement? data = doc.Element("Line1");

                    ArgumentNullException.ThrowIfNull(data);

                    string livedata = GetElementString(data);

                    // Text holds the text nodes of Line1, and the last one is taken as the source
                    // string; if there are none, "^Unknown Source^1" is used instead.
                    string sourceraw = result.Line1.Text.TakeLast(1).SingleOrDefault() ?? "^Unknown Source^1";
                    // Example: "^Wire^1" parses to {Wire: 1}, so the source is "Wire".
                    string source = ParseLiveDataResponse(sourceraw).Select(x => x.Key).TakeLast(1).Single();

                    // DateTime.Parse uses the current culture, and a malformed pubDate throws
                    // FormatException, which the catch below does not convert.
                    LiveDataNewsResponseItemDTO[] newsitems = [.. result.Line1.news.Select(x => new LiveDataNewsResponseItemDTO(x.linkid, x.head, x.story, DateTime.Parse(x.pubDate)))];

                    return new LiveDataNewsResponseDTO(source, newsitems, livedata);
                }
                catch (InvalidOperationException ex)
                {
                    throw new LiveDataInvalidCustomerIdException("News service is denied or SubscriptionAccessToken is invalid.", subscriptionAccessToken, ex);
                }
            }
        }

        /// <summary>
        /// Returns the element's inner XML, child markup included, or an empty string for null.
        /// </summary>
        private static string GetElementString(XElement element)
        {
            if (element == null)
            {
                return string.Empty;
            }

            using XmlReader reader = element.CreateReader();
            // MoveToContent places the reader on the element itself, so ReadInnerXml returns its
            // children rather than an empty string.
            reader.MoveToContent();

            return reader.ReadInnerXml();
        }

        public async Task<LiveDataResponseDTO> GetStockDataAsync(string subscriptionAccessToken)
        {
            string url = CreateUrl(_url, subscriptionAccessToken, "s1");

            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url);

            HttpResponseMessage response = await _httpClient.SendAsync(request);

            response.EnsureSuccessStatusCode();  // Throws HttpRequestException for non-2xx status codes

            string? xmlString = await response.Content.ReadAsStringAsync()
                ?? throw new InvalidOperationException("Received null content from the HTTP response.");

            using (StringReader reader = new StringReader(xmlString))
            {
                try
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(StockFeed.ElitePILiveData));

                    StockFeed.ElitePILiveData? result = serializer.Deserialize(reader) as StockFeed.ElitePILiveData;

                    ArgumentNullException.ThrowIfNull(result);

                    // The DTO carries both the parsed pairs and the original Line3 string.
                    return new LiveDataResponseDTO(ParseLiveDataResponse(result.Line3), result.Line3);
                }
                catch (InvalidOperationException ex)
                {
                    throw new LiveDataInvalidCustomerIdException("Stock service is denied or SubscriptionAccessToken is invalid.", subscriptionAccessToken, ex);
                }
            }
        }

        public async Task<LiveDataResponseDTO> GetWeatherDataAsync(string subscriptionAccessToken)
        {
            string url = CreateUrl(_url, subscriptionAccessToken, "w1");

            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url);

            HttpResponseMessage response = await _httpClient.SendAsync(request);

            response.EnsureSuccessStatusCode();  // Throws HttpRequestException for non-2xx status codes

            string? xmlString = await response.Content.ReadAsStringAsync()
                ?? throw new InvalidOperationException("Received null content from the HTTP response.");

            using (StringReader reader = new StringReader(xmlString))
            {
                try
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(WeatherFeed.ElitePILiveData));

                    WeatherFeed.ElitePILiveData? result = serializer.Deserialize(reader) as WeatherFeed.ElitePILiveData;

                    ArgumentNullException.ThrowIfNull(result);

                    // Weather data arrives in Line2 and is handled exactly like the stock feed's
                    // Line3.
                    return new LiveDataResponseDTO(ParseLiveDataResponse(result.Line2), result.Line2);
                }
                catch (InvalidOperationException ex)
                {
                    throw new LiveDataInvalidCustomerIdException("Weather service is denied or SubscriptionAccessToken is invalid.", subscriptionAccessToken, ex);
                }
            }
        }

        /// <summary>
        /// Splits on '^' and drops empty entries, so leading, trailing and doubled carets vanish;
        /// the remaining items then alternate between key and value. Example: "^A^1^B^2^" gives {A:
        /// 1, B: 2}. A repeated key keeps its later value, and an odd number of items makes parts[i
        /// + 1] throw IndexOutOfRangeException.
        /// </summary>
        private static Dictionary<string, string> ParseLiveDataResponse(string input)
        {
            var parts = input.Split('^', StringSplitOptions.RemoveEmptyEntries);
            var dict = new Dictionary<string, string>();

            for (int i = 0; i < parts.Length; i += 2)
            {
                dict[parts[i]] = parts[i + 1];
            }

            return dict;
        }

        /// <summary>
        /// Any query parameters already in the base URL are kept, while qk and fd are set or
        /// overwritten; the query's ToString URL-encodes the values.
        /// </summary>
        private static string CreateUrl(string url, string customerId, string feedType)
        {
            var uriBuilder = new UriBuilder(url);
            var query = HttpUtility.ParseQueryString(uriBuilder.Query);
            query["qk"] = customerId;
            query["fd"] = feedType;
            uriBuilder.Query = query.ToString();
            return uriBuilder.ToString();
        }
    }
}
