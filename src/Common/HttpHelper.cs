/*
 * Sends HTTP(S) requests using settings the caller places in the properties (Url, Method,
 * PostData, headers, Encoding), then exposes the outcome through Html, StatusCode, Headers and
 * ErrMsg. Do reads a text response; GetStream returns the response bytes and can first save them
 * to a file. Both calls build a fresh CookieContainer from the Cookies list and merge the response
 * cookies back into that list by name, so one instance carries cookies from one request to the
 * next. Neither call throws: Do returns false and GetStream returns null, with the exception
 * message left in ErrMsg.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Web;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Collections.Specialized;
using System.Text;

namespace Common
{
    public class HttpHelper
    {
        /// <summary>
        /// Client-side cookie store shared by Do and GetStream. Each request copies it into a new
        /// CookieContainer, and each response's cookies replace any entries with the same name.
        /// </summary>
        private List<Cookie> cookies;
        private HttpStatusCode statusCode;
        /// <summary>
        /// Response headers from the last successful Do. GetStream does not update this field.
        /// </summary>
        private WebHeaderCollection headers;
        private bool allowAutoRedirect;
        private string url;
        private string referer;
        private string accept;
        private string acceptEncoding;
        private string acceptLanguage;
        private string contentType;
        private bool keepAlive;
        private string userAgent;
        private string postData;
        private Method method;
        private Encoding encoding;
        /// <summary>
        /// Only the catch blocks write this after construction, so after a successful call it still
        /// holds the message from any earlier failure.
        /// </summary>
        private string errMsg;
        private string html;

        /// <summary>
        /// 工具构造函数，实例化各属性
        /// </summary>
        public HttpHelper()
        {
            // Defaults: Encoding, ContentType, UserAgent and Accept come from string lookups.
            // AcceptLanguage and AcceptEncoding stay null, and KeepAlive and AllowAutoRedirect
            // stay false, so Do leaves those headers out unless the caller sets them.
            this.Cookies = new List<Cookie>();
            this.Url = string.Empty;
            this.PostData = string.Empty;
            this.Referer = string.Empty;
            this.Method = Method.GET;
            this.Html = string.Empty;
            this.ErrMsg = string.Empty;
            this.Encoding = Encoding.GetEncoding(ECo8dAxFuP8Y8VDWW5.h.Ygi2Fh0hm(1732));
            this.ContentType = ECo8dAxFuP8Y8VDWW5.h.Ygi2Fh0hm(1746);
            this.UserAgent = ECo8dAxFuP8Y8VDWW5.h.Ygi2Fh0hm(1816);
            this.Accept = ECo8dAxFuP8Y8VDWW5.h.Ygi2Fh0hm(2042);
        }

        /// <summary>
        /// Reads a non-public instance property of WebHeaderCollection by reflection, casts it to a
        /// NameValueCollection and writes name=value into it directly, which skips the public
        /// header setters. If no such property is found, nothing is written and no error is raised.
        /// </summary>
        public static void SetHeaderValue(WebHeaderCollection header, string name, string value)
        {
            PropertyInfo property = typeof(WebHeaderCollection).GetProperty(ECo8dAxFuP8Y8VDWW5.h.Ygi2Fh0hm(2208), BindingFlags.Instance | BindingFlags.NonPublic);
            if (property != null)
            {
                NameValueCollection collection = property.GetValue(header, null) as NameValueCollection;
                collection[name] = value;
            }
        }

        /// <summary>
        /// Http(s)请求
        /// </summary>
        public bool Do()
        {
            // Declared outside the try so the finally block can release whatever was created
            // before a failure.
            HttpWebRequest httpWebRequest = null;
            HttpWebResponse httpWebResponse = null;
            bool result;
            try
            {
                //初始化对像，并设置请求的URL地址
                httpWebRequest = (HttpWebRequest) WebRequest.Create(this.Url);

                //Header set
                httpWebRequest.CookieContainer = this.CookieContainer;

                if (!string.IsNullOrEmpty(this.Referer))
                {
                    httpWebRequest.Referer = this.Referer;
                }

                httpWebRequest.Accept = this.Accept;

                if (!string.IsNullOrEmpty(this.AcceptLanguage))
                {
                    httpWebRequest.Headers[HttpRequestHeader.AcceptLanguage] = this.AcceptLanguage;
                }

                if (!string.IsNullOrEmpty(this.AcceptEncoding))
                {
                    httpWebRequest.Headers[HttpRequestHeader.AcceptEncoding] = this.AcceptEncoding;
                }

                if (this.KeepAlive)
                {
                    // Goes through SetHeaderValue rather than the Headers indexer, so the value is
                    // written into the header store directly.
                    HttpHelper.SetHeaderValue(httpWebRequest.Headers, ECo8dAxFuP8Y8VDWW5.h.Ygi2Fh0hm(2242), ECo8dAxFuP8Y8VDWW5.h.Ygi2Fh0hm(2266));
                }

                httpWebRequest.UserAgent = this.UserAgent;
                // Enum.GetName returns the member name, so for example Method.POST is sent as
                // "POST". Each enum member name must therefore be a valid HTTP verb.
                httpWebRequest.Method = Enum.GetName(typeof(Method), this.Method);
                // Stops a POST from sending an Expect: 100-continue header and waiting for the
                // server's interim reply before the body. The ServicePoint is shared by requests
                // to the same host, so this setting affects them too.
                httpWebRequest.ServicePoint.Expect100Continue = false;

                // When false, a 3xx response is returned as-is instead of being followed, and its
                // Location header ends up in Headers.
                httpWebRequest.AllowAutoRedirect = this.AllowAutoRedirect;

                //POST请求
                if (this.Method == Method.POST && !string.IsNullOrEmpty(this.PostData))
                {
                    httpWebRequest.ContentType = this.ContentType;

                    //POST数据/验证数据编码
                    byte[] bytes = this.Encoding.GetBytes(this.PostData);
                    // The length is a byte count, not a character count. For example, "a=é"
                    // encoded as UTF-8 is 4 bytes but only 3 characters.
                    httpWebRequest.ContentLength = bytes.Length;

                    //发送POST数据
                    Stream requestStream = httpWebRequest.GetRequestStream();
                    requestStream.Write(bytes, 0, bytes.Length);
                    requestStream.Close();
                }

                // GetResponse throws for 4xx and 5xx statuses. Those cases go to the catch block,
                // so StatusCode, Headers and Html keep their previous values.
                httpWebResponse = (HttpWebResponse) httpWebRequest.GetResponse();

                this.Headers = httpWebResponse.Headers;

                StreamReader streamReader = null;

                //如果服务器支持GZip且开启了Gzip，则添加GZipStream流读取
                if (httpWebResponse.ContentEncoding != null && httpWebResponse.ContentEncoding.Equals(ECo8dAxFuP8Y8VDWW5.h.Ygi2Fh0hm(2290), StringComparison.InvariantCultureIgnoreCase))
                {
                    streamReader = new StreamReader(new GZipStream(httpWebResponse.GetResponseStream(), CompressionMode.Decompress), this.Encoding); //读取流
                } else
                {
                    streamReader = new StreamReader(httpWebResponse.GetResponseStream(), this.Encoding); //获取响应的HTML
                }

                // Disposing the reader also closes the response stream, decompressing or not.
                using (streamReader)
                {
                    this.Html = streamReader.ReadToEnd();
                }

                this.StatusCode = httpWebResponse.StatusCode;

                // Cookies are matched by name only. For example, if the store holds sid=1 and the
                // response sets sid=2, the store ends with a single sid=2, whatever the path of
                // either cookie.
                foreach (Cookie cookie in httpWebResponse.Cookies)
                {
                    //查找同名客户端cookie，避免出现多个相同Cookie的情况
                    if (this.Cookies.Find(c => c.Name == cookie.Name) != null)
                    {
                        //删除已存在的Cookie，以准备添加新的Cookie
                        this.Cookies.RemoveAll(c => c.Name == cookie.Name);
                    }

                    //向客户端cookie添加最新的Cookie
                    this.Cookies.Add(cookie);
                }

                //HTTP访问成功返回true

                result = true;
            }
            catch (Exception ex)
            {
                // Catches every exception, including a bad Url, a network failure and an HTTP
                // error status. Only the message is kept.
                this.ErrMsg = ex.Message;
                result = false;
            }
            finally
            {
                //断开HTTP连接
                if (httpWebRequest != null)
                {
                    // Abort runs on every path, including success. On success the body has already
                    // been read by this point.
                    httpWebRequest.Abort();
                }

                if (httpWebResponse != null)
                {
                    httpWebResponse.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// 获取文件流
        /// </summary>
        public byte[] GetStream()
        {
            // Sends a reduced version of Do's request: no Accept-Language, Accept-Encoding,
            // keep-alive, redirect or 100-continue settings, and never a request body. Here
            // PostData is used as a file path, not as form data.
            HttpWebRequest httpWebRequest = null;
            HttpWebResponse httpWebResponse = null;
            byte[] result;
            try
            {
                //初始化对像，并设置请求的URL地址
                httpWebRequest = (HttpWebRequest) WebRequest.Create(this.Url);

                // ContentType is set whatever the method, including GET.
                httpWebRequest.ContentType = this.ContentType;
                httpWebRequest.CookieContainer = this.CookieContainer;

                if (!string.IsNullOrEmpty(this.Referer))
                {
                    httpWebRequest.Referer = this.Referer;
                }

                httpWebRequest.Accept = this.Accept;
                httpWebRequest.UserAgent = this.UserAgent;
                httpWebRequest.Method = Enum.GetName(typeof(Method), this.Method);

                httpWebResponse = (HttpWebResponse) httpWebRequest.GetResponse();

                //post data有字符,才将记录保存
                if (this.PostData.Length > 0)
                {
                    // SaveBinaryFile reads the response stream to its end and closes it.
                    HttpHelper.SaveBinaryFile(httpWebResponse, this.PostData);
                }

                foreach (Cookie cookie in httpWebResponse.Cookies)
                {
                    //查找同名客户端cookie，避免出现多个相同Cookie的情况
                    if (this.Cookies.Find(c => c.Name == cookie.Name) != null)
                    {
                        //删除已存在的Cookie，以准备添加新的Cookie
                        this.Cookies.RemoveAll(c => c.Name == cookie.Name);
                    }

                    //向客户端cookie添加最新的Cookie
                    this.Cookies.Add(cookie);
                }

                Stream responseStream = httpWebResponse.GetResponseStream();

                //响应已保存到文件时，响应流已读完，从文件读回数据
                result = this.PostData.Length > 0 ? File.ReadAllBytes(this.PostData) : HttpHelper.ReadFully(responseStream);

                responseStream.Close();
            }
            catch (Exception ex)
            {
                // The caller sees null. StatusCode and Headers are not updated by this method on
                // any path.
                this.ErrMsg = ex.Message;
                result = null;
            }
            finally
            {
                //断开HTTP连接
                if (httpWebRequest != null)
                {
                    httpWebRequest.Abort();
                }

                if (httpWebResponse != null)
                {
                    httpWebResponse.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Copies a stream into memory in 128-byte chunks until Read returns 0. For example, a
        /// 300-byte stream may arrive as 128, 128 and 44 bytes and gives a 300-byte array. An empty
        /// stream gives an empty array. The stream is not closed.
        /// </summary>
        public static byte[] ReadFully(Stream stream)
        {
            byte[] buffer = new byte[128];

            using (MemoryStream ms = new MemoryStream())
            {
                while (true)
                {
                    int count = stream.Read(buffer, 0, buffer.Length);
                    if (count <= 0)
                    {
                        return ms.ToArray();
                    }
                    ms.Write(buffer, 0, count);
                }
            }
        }

        /// <summary>
        /// 下载提交图片至本地
        /// </summary>
        /// <param name="response">WebResponse</param>
        /// <param name="savePath">图片保存路径</param>
        /// <returns>布尔值</returns>
        private static bool SaveBinaryFile(WebResponse response, string savePath)
        {
            // There is no catch block here: any I/O exception reaches GetStream's catch. As a
            // result, this method either returns true or throws.
            bool result = false;
            byte[] buffer = new byte[1024];

            Stream fileStream = null;
            Stream responseStream = null;

            try
            {
                //如果即将存储的文件名在磁盘中已经存在，则删除该文件
                if (File.Exists(savePath))
                {
                    File.Delete(savePath);
                }

                //指定文件存储
                fileStream = File.Create(savePath);

                //获取响应流
                responseStream = response.GetResponseStream();

                //开始一组下载
                int count;
                // Reads in 1024-byte chunks and stops at the first Read that returns 0.
                do
                {
                    count = responseStream.Read(buffer, 0, buffer.Length);
                    if (count > 0)
                    {
                        fileStream.Write(buffer, 0, count);
                    }
                } while (count > 0);

                //下载成功返回true
                result = true;
            }
            finally
            {
                //关闭流
                if (fileStream != null)
                {
                    fileStream.Close();
                }
                if (responseStream != null)
                {
                    responseStream.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// 客户端Cookies集合，获取或设置
        /// </summary>
        public List<Cookie> Cookies
        {
            get
            {
                return this.cookies;
            }
            // Setting null makes the next request fail inside the CookieContainer getter, and that
            // failure is reported through ErrMsg.
            set
            {
                this.cookies = value;
            }
        }

        /// <summary>
        /// Http响应的Cookie容器类，用户服务端传来的Cookie验证，该属性为当前类的内部属性
        /// </summary>
        private CookieContainer CookieContainer
        {
            get
            {
                // Throws if Url is empty or relative, for example with the constructor's default
                // Url. The exception is caught by the calling method.
                string host = new Uri(this.Url).Host;

                CookieContainer cookieContainer = new CookieContainer();

                //循环当前客户端cookie属性所有值
                foreach (Cookie cookie in this.Cookies)
                {
                    //当前属性赋值
                    cookie.Domain = host;

                    //向Cookie容器添加Cookie的属性值，该保存cookie组,为下一次请求作验证
                    cookieContainer.Add(cookie);
                }

                return cookieContainer;
            }
        }

        /// <summary>
        /// 响应状态码
        /// </summary>
        public HttpStatusCode StatusCode
        {
            get
            {
                return this.statusCode;
            }
            // Only Do writes this, and only after a successful response.
            private set
            {
                this.statusCode = value;
            }
        }

        /// <summary>
        /// Http响应报头
        /// </summary>
        public WebHeaderCollection Headers
        {
            get
            {
                return this.headers;
            }
            // Only Do writes this, before the body is read.
            private set
            {
                this.headers = value;
            }
        }

        /// <summary>
        /// 是否允许302重定向
        /// </summary>
        public bool AllowAutoRedirect
        {
            get
            {
                return this.allowAutoRedirect;
            }
            set
            {
                this.allowAutoRedirect = value;
            }
        }

        /// <summary>
        /// 请求URL必须填写
        /// </summary>
        public string Url
        {
            get
            {
                return this.url;
            }
            set
            {
                this.url = value;
            }
        }

        /// <summary>
        /// Referer,请求来源URL
        /// </summary>
        public string Referer
        {
            get
            {
                return this.referer;
            }
            set
            {
                this.referer = value;
            }
        }

        /// <summary>
        /// Accept
        /// </summary>
        public string Accept
        {
            get
            {
                return this.accept;
            }
            set
            {
                this.accept = value;
            }
        }

        /// <summary>
        /// Accept-Encoding
        /// </summary>
        public string AcceptEncoding
        {
            get
            {
                return this.acceptEncoding;
            }
            set
            {
                this.acceptEncoding = value;
            }
        }

        /// <summary>
        /// Accept-Language
        /// </summary>
        public string AcceptLanguage
        {
            get
            {
                return this.acceptLanguage;
            }
            set
            {
                this.acceptLanguage = value;
            }
        }

        /// <summary>
        /// Content-Type
        /// </summary>
        public string ContentType
        {
            get
            {
                return this.contentType;
            }
            set
            {
                this.contentType = value;
            }
        }

        /// <summary>
        /// Keep-Alive
        /// </summary>
        public bool KeepAlive
        {
            get
            {
                return this.keepAlive;
            }
            set
            {
                this.keepAlive = value;
            }
        }

        /// <summary>
        /// 浏览器代理
        /// </summary>
        public string UserAgent
        {
            get
            {
                return this.userAgent;
            }
            set
            {
                this.userAgent = value;
            }
        }

        /// <summary>
        /// POST数据
        /// </summary>
        public string PostData
        {
            get
            {
                return this.postData;
            }
            set
            {
                this.postData = value;
            }
        }

        /// <summary>
        /// 请求方式
        /// </summary>
        public Method Method
        {
            get
            {
                return this.method;
            }
            set
            {
                this.method = value;
            }
        }

        /// <summary>
        /// 编码，该属性决定了html的显示，编码错误则乱码
        /// Request和Response段编码必须一样
        /// </summary>
        public Encoding Encoding
        {
            get
            {
                return this.encoding;
            }
            set
            {
                this.encoding = value;
            }
        }

        /// <summary>
        /// 异常消息
        /// </summary>
        public string ErrMsg
        {
            get
            {
                return this.errMsg;
            }
            // The value is public so callers can clear it between requests.
            set
            {
                this.errMsg = value;
            }
        }

        /// <summary>
        /// 获取响应的HTML
        /// </summary>
        public string Html
        {
            get
            {
                return this.html;
            }
            set
            {
                this.html = value;
            }
        }
    }
}
