// Stand-in for the Amplitude analytics SDK: logs the events and revenue it receives after init (SdkStub.AnalyticsStandIn).
using System.Collections.Generic;
using EngineStub;
using SdkStub;

public class Amplitude
{
    private static Amplitude s_instance;
    private bool _initialized;

    static Amplitude()
    {
        World.Resetting += () => s_instance = null;
    }

    private Amplitude() { }

    public static Amplitude Instance => s_instance ?? (s_instance = new Amplitude());

    public bool logging { get; set; }

    public void init(string apiKey)
    {
        // This stub ignores the API key, whereas Amplitude uses it to route events to a project.
        _initialized = true;
    }

    public void logEvent(string evt, IDictionary<string, object> properties)
    {
        if (!_initialized)
        {
            AnalyticsStandIn.Drop("Amplitude", evt);
            return;
        }
        AnalyticsStandIn.Receive("Amplitude", evt, properties);
    }

    public void logRevenue(string productId, int quantity, double price)
    {
        if (!_initialized)
        {
            AnalyticsStandIn.Drop("Amplitude", "revenue");
            return;
        }
        AnalyticsStandIn.Receive("Amplitude", "revenue", new Dictionary<string, object>
        {
            { "productId", productId }, { "quantity", quantity }, { "price", price }
        });
    }
}
