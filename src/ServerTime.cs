/*
 * Keeps one persistent instance that fetches a clock string over HTTP at startup, and answers Now
 * by adding elapsed real time to that fetched value. Awake makes the first instance survive scene
 * loads and starts the fetch coroutine; any later duplicate destroys itself. The coroutine
 * alternates between two servers, waiting half a second after each failed parse, until a time
 * parses or the attempt or time limit runs out. Until a fetch succeeds, or while forceLocalTime is
 * set, Now returns the local clock.
 */
using UnityEngine;
using System.Collections;
using System.Globalization;

public class ServerTime : MonoBehaviour
{
    public static bool isConnecting { get; private set; }

    private const int maxRetryAttempts = 10;
    private const float maxRetryDuration = 14f; // seconds

    private const string primaryTimeServerUrl = "http://time-primary.example/gettime.php";
    private const string secondaryTimeServerUrl = "http://time-secondary.example/gettime.php";

    private static ServerTime instance = null;

    /// <summary>
    /// Real-time seconds since startup when the reply arrived; together with lastServerTime it
    /// forms the anchor for Now.
    /// </summary>
    private static float gameTimeAtLastServerUpdate;

    private static System.DateTime lastServerTime;

    public static bool isServerTimeAvailable = false;

    public static System.DateTime Now
    {
        get
        {
            if (forceLocalTime || !isServerTimeAvailable)
            {
                return System.DateTime.Now;
            }
            else
            {
                // Example: if the server said 12:00:00 at realtimeSinceStartup 5, at 35 this
                // returns 12:00:30. Real time ignores time scale and pauses.
                return lastServerTime + System.TimeSpan.FromSeconds(Time.realtimeSinceStartup - gameTimeAtLastServerUpdate);
            }
        }
    }

    public static bool forceLocalTime = false;

    void Awake()
    {
        if (instance == null)
        {
            isConnecting = true;
            instance = this;
            DontDestroyOnLoad(gameObject);
            StartCoroutine(GetServerTime());
        }
        else
        {
            Destroy(gameObject);
        }
    }

    IEnumerator GetServerTime()
    {
        isConnecting = true;
        var connectStartTime = Time.realtimeSinceStartup;
        var attempts = 0;
        do
        {
            var timeServerUrl = primaryTimeServerUrl;
            // Even attempt counts (0, 2, ...) use the primary URL, odd ones the secondary.
            if (attempts % 2 == 0)
            {
                timeServerUrl = primaryTimeServerUrl;
            }
            else
            {
                timeServerUrl = secondaryTimeServerUrl;
            }

            var doDelay = false;

            attempts = attempts + 1;

            WWW www = new WWW(timeServerUrl);
            yield return www;

            try
            {
                // Stamped right after the reply and before parsing, so the anchor matches when the
                // text arrived.
                gameTimeAtLastServerUpdate = Time.realtimeSinceStartup;
                Debug.Log("Time on the server is now: " + www.text + " with offset: " + gameTimeAtLastServerUpdate);
                var serverTimeString = www.text;

                // Chop off any \r or \n or \r\n if we got a text file instead of straight php output
                var index = serverTimeString.IndexOfAny(new[] { '\r', '\n' });
                // Only a break after position 0 trims; a reply starting with a break is left as
                // is.
                if (index > 0) serverTimeString = serverTimeString.Substring(0, index);

                // Parse the date
                string format = "yyyy/MM/dd H:mm:ss";
                // Hours may be one digit; the other fields are zero-padded.
                lastServerTime = System.DateTime.ParseExact(serverTimeString, format, CultureInfo.InvariantCulture);

                Debug.Log("Parsed as DateTime: " + lastServerTime);

                isServerTimeAvailable = true;
            }
            catch (System.Exception e)
            {
                Debug.Log("DateTime parse of server time text failed:  - " + e.Message);
                // Only failed attempts wait before retrying; a successful parse ends the loop.
                doDelay = true;
            }

            if (doDelay)
            {
                yield return new WaitForSeconds(0.5f);
            }
        }
        while (isServerTimeAvailable == false && attempts <= maxRetryAttempts && Time.realtimeSinceStartup < connectStartTime + maxRetryDuration);
        // Cleared whether or not a time was obtained; callers check isServerTimeAvailable for
        // success.
        isConnecting = false;
    }


}
