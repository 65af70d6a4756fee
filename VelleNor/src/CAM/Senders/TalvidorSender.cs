/*
 * Hands a JSON string to a web page by serving it from a short-lived local HTTP server and then
 * opening the page's address with the shell. Send starts at the first port. OpenTalvidor starts
 * the server and, when starting it throws an HttpListenerException, retries on the next port. When
 * no port is left, or any other error occurs, a dialog shows the JSON. RunServer answers every
 * request with the JSON for the given time and adds a CORS allow header only for the page's own
 * origin; isDevMode picks which of two addresses is opened and allowed.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace VelleNor.CAM.Senders
{
    public class TalvidorSender : ISender
    {
        private bool isDevMode;

        public TalvidorSender(bool _isDevMode = false)
        {
            isDevMode = _isDevMode;
        }

        /// <summary>
        /// The first port tried is 8002. OpenTalvidor moves up one port each time the listener
        /// cannot start, and stops after 8005.
        /// </summary>
        public void Send(String pathJson)
        {
            OpenTalvidor(pathJson, 8002);
        }

        /// <summary>
        /// Emarfにパスのデータを送る
        /// </summary>
        /// <param name="json">送信するパスのJSON</param>
        /// <param name="port">データを提供するローカルサーバーのポート</param>
        public  void OpenTalvidor(string json, int port)
        {
            if (port > 8005)
            {
                Rhino.UI.Dialogs.ShowTextDialog("すべてのポートが使われていてEmarfにデータが送れませんでした。\n" + json, "エラー");
                return;
            }
            // The server has to be listening before the page opens so that the page's request
            // finds the data, and 15000 keeps it up for 15 seconds. A busy port makes
            // listener.Start throw synchronously inside RunServer, which is what reaches the
            // catch.
            try
            {
                // 予めサーバーを起動
                RunServer(json, port, 15000);

                // コマンドライン出力
                Rhino.RhinoApp.WriteLine("Emarfにデータを送信しています...");
                string url = GetTalvidorUrl();

                

                // The page is opened on a worker thread with shell execute, which hands the
                // address to the system's default handler; an error thrown in this task is not
                // seen by the catch below.
                Task.Run(() =>
                {
                    var psi = new ProcessStartInfo
                    {
                        FileName = url,
                        UseShellExecute = true
                    };
                    Process.Start(psi);

                });
                
            }
            catch (Exception e)
            {
                // The exact type is compared, so a subclass of HttpListenerException would show
                // the dialog instead. Example: if 8002 is busy the call moves to 8003, and if 8003
                // to 8005 are busy too, the call with 8006 shows the dialog.
                if (e.GetType() == typeof(HttpListenerException))
                {

                    OpenTalvidor(json, port + 1);

                }
                else
                {
                    Rhino.UI.Dialogs.ShowTextDialog(e.Message + "\n" + e.ToString() +
                    "\nEmarfにデータが送れませんでした。\n" + json, "エラー");
                                   

                }
                
            }

        }

        
        private string GetTalvidorUrl()
        {
            string url = "https://my.talvidor.example/talvidor-plugin/";
            if (isDevMode)
            {
                // Dev mode switches to the other address, which RunServer then also uses as the
                // allowed origin.
                url = "https://dev-my.talvidor.example/talvidor-plugin/";
            }
            return url;
        }

        // Emarfがポートに対してリクエストを送った時、データを送信してくれるサーバー      
        public  void RunServer(string json, int port, int timeout)
        {
            // GetLeftPart(Authority) keeps the scheme, host and any port of the page address and
            // drops the path, which is the form a browser sends in the Origin header.
            string allowedOrigin = new Uri(GetTalvidorUrl()).GetLeftPart(UriPartial.Authority);

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();

            bool stopped = false;

            Task.Run(async () =>
            {
                while (!stopped)
                {
                    HttpListenerContext context = await listener.GetContextAsync();
                    HttpListenerRequest request = context.Request;
                    HttpListenerResponse res = context.Response;
                    res.StatusCode = 200;
                    string requestOrigin = request.Headers["Origin"];
                    // The Origin header is compared ignoring case and a trailing slash; requests
                    // from other origins still get the 200 and the body, only without the allow
                    // header.
                    if (requestOrigin != null && string.Equals(requestOrigin.TrimEnd('/'), allowedOrigin, StringComparison.OrdinalIgnoreCase))
                    {
                        res.AddHeader("Access-Control-Allow-Origin", allowedOrigin);
                    }
                    // Vary: Origin goes on every response because the allow header depends on the
                    // request's origin.
                    res.AddHeader("Vary", "Origin");
                    
                    string responseString = "";
                    // A CORS preflight, sent as OPTIONS, gets an empty body, and any other method
                    // gets the JSON.
                    if(request.HttpMethod != "OPTIONS")
                    {
                        responseString = json;
                    }
                    byte[] b = Encoding.UTF8.GetBytes(responseString);
                    await res.OutputStream.WriteAsync(b, 0, b.Length);
                    res.OutputStream.Close();
                    res.Close();
                }
            });
            // After timeout milliseconds the listener is stopped and closed; the stopped flag is
            // only read between requests, so stopping the listener is what ends a wait already in
            // progress.
            Task.Run(async () =>
            {
                await Task.Delay(timeout);
                stopped = true;
                listener.Stop();
                listener.Close();
            });
        }
    }
}
