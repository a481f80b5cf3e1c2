// Stands in for the restaurant platform's API server (api/…): chat, content by group name,
// business directories, adverts, analytics sessions, log uploads, employees and store occupancy.
// Adverts, analytics and log upload are plain stand-ins: the seeded adverts, and a record of what was sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using static ApiServer.ApiHost;
using static ApiServer.PlatformApi;

namespace ApiServer
{
    static class MiscApi
    {
        static State State => ApiHost.State;

        public static void Map(WebApplication app)
        {
            var api = app.MapGroup("api");
            // The chat about one thing (a store, an order…), named by its tag and external id, for signed-in clients.
            var chat = SignedIn(api.MapGroup("chat"));

            chat.MapGet("GetChat", (HttpContext c) =>
                Json(State.ChatMessages.Where(m => m.Tags == Query(c, "tags") && m.ExternalId.ToString() == Query(c, "ExternalId")).OrderBy(m => m.Date)));
            chat.MapPost("SendMessage", async Task<IResult> (HttpContext c) =>
            {
                var sent = (await Body(c.Request)).ToObject<ChatMessage>();
                sent.ChatMessageID = State.ChatMessages.Select(m => m.ChatMessageID).DefaultIfEmpty(0).Max() + 1;
                sent.ClientID = ClientOf(c).ClientID;
                sent.Date = DateTime.Now;
                State.ChatMessages.Add(sent);
                return Json(sent);
            });

            // The pages of the content group so named (every group without a name), in the language.
            api.MapGet("cms/getbygroupname", (HttpContext c) =>
            {
                var language = State.Language(LanguageID(c));
                var name = Query(c, "CmsGroupName");
                var groups = State.CmsGroups.Where(g => name == null || string.Equals(g.Name, name, StringComparison.OrdinalIgnoreCase)).Select(g => g.CmsGroupID).ToList();
                return Json(State.StoreContent
                    .Where(x => x.LanguageID == language.LanguageID && groups.Contains(x.CmsGroupID))
                    .Select(x => new { x.CmsID, x.StoreID, x.Title, x.Content }));
            });

            api.MapGet("query/businessdirectory", () => Json(State.BusinessDirectories));
            api.MapGet("query/businessdirectorydepartment", (HttpContext c) =>
                Json(State.BusinessDirectoryDepartments.Where(d => d["BusinessDirectoryId"]?.ToString() == Query(c, "BusinessDirectoryId"))));
            api.MapGet("query/GetAdvertising", () => Json(State.Advertising));

            api.MapPost("ApplicationAnalytics/AnalyticsSave", async Task<IResult> (HttpContext c) =>
            {
                State.AnalyticsSessions.Add(await Body(c.Request));
                return Json(true);
            });
            api.MapPost("client/UploadLog", async Task<IResult> (HttpContext c) =>
            {
                var file = c.Request.HasFormContentType ? (await c.Request.ReadFormAsync()).Files["logFile"] : null;
                if (file == null)
                    return Error(StatusCodes.Status400BadRequest, "The logFile part is missing");
                using (var reader = new StreamReader(file.OpenReadStream()))
                    State.UploadedLogs.Add(new UploadedLog { ClientID = State.ClientByToken(Bearer(c))?.ClientID, FileName = file.FileName, Content = await reader.ReadToEndAsync(), Date = DateTime.Now });
                return Json(true);
            });

            api.MapGet("employee/Login", (HttpContext c) =>
            {
                var employee = State.Employees.FirstOrDefault(e => string.Equals(e.Username, Query(c, "username"), StringComparison.OrdinalIgnoreCase));
                if (employee == null || employee.Password != Query(c, "password"))
                    return Error(StatusCodes.Status401Unauthorized, "Wrong username or password");
                var token = State.NewToken();
                State.EmployeeTokens[token] = employee.EmployeeID;
                return Json(new { access_token = token, token_type = "bearer" });
            });
            // The employee's stores as flat store rows.
            api.MapGet("employee/GetStores", (HttpContext c) =>
            {
                var token = Bearer(c);
                var employee = token != null && State.EmployeeTokens.TryGetValue(token, out var id) ? State.Employees.FirstOrDefault(e => e.EmployeeID == id) : null;
                if (employee == null)
                    return Error(StatusCodes.Status401Unauthorized, "Unknown or missing bearer token");
                var result = JObject.FromObject(StoreResult(State.Stores.Where(s => employee.Stores.Contains(s.StoreID)), State.Language(null)));
                return Json(result["Stores"]);
            });

            api.MapGet("axis/get", (HttpContext c) =>
                long.TryParse(Query(c, "storeID"), out var id) && State.Stores.Any(s => s.StoreID == id)
                    ? Json(State.Occupancy.GetValueOrDefault(id) ?? new JArray())
                    : Error(StatusCodes.Status404NotFound, "No such store"));
        }
    }
}
