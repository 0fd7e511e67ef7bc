// Stand-in for the vendor's analytics endpoint: it keeps each event that the TelnoBex service posts, in
// memory, and hands them all back on GET so that a test can read what arrived.
using System.Collections.Generic;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace VendorServer
{
    public static partial class VendorServerApp
    {
        private static readonly List<JsonElement> analyticsEvents = new List<JsonElement>();

        static partial void MapAnalytics(WebApplication app)
        {
            app.MapPost("/telnobex/events", (JsonElement body) =>
            {
                lock (analyticsEvents)
                {
                    analyticsEvents.Add(body.Clone());
                }
                return Results.Ok();
            });
            app.MapGet("/telnobex/events", () =>
            {
                lock (analyticsEvents)
                {
                    return Results.Json(analyticsEvents.ToArray());
                }
            });
        }
    }
}
