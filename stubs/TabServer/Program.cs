// Stand-in for the game's tab-sharing web server (getPages.php, getTabs.php, addTab.php,
// deleteSong.php, setRating.php), kept in memory. Not the real server.
// Answers by path alone, so it also serves absolute-form requests sent through it as an HTTP proxy.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

var app = WebApplication.Create(args);
var key = app.Configuration["SecretKey"] ?? "YOUR_SECRET_KEY";
var json = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower };
var tabs = new List<Tab>();
var nextId = 1;
string[] verbs = { "GET", "POST" };

string Md5(string s) => Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(s)));

async Task<Func<string, string>> Fields(HttpRequest r)
{
	if (!r.HasFormContentType)
		return k => r.Query[k].ToString();
	var form = await r.ReadFormAsync();
	return k => form[k].ToString();
}

app.MapMethods("/getPages.php", verbs, () =>
{
	lock (tabs)
		return Results.Text(tabs.Count.ToString());
});

app.MapMethods("/getTabs.php", verbs, async (HttpRequest r) =>
{
	var f = await Fields(r);
	var name = f("tab_name");
	int.TryParse(f("page"), out var page);
	lock (tabs)
	{
		var found = tabs.Where(t => name == "" || t.TabName.Contains(name, StringComparison.OrdinalIgnoreCase));
		return Results.Text(string.Concat(found.OrderBy(t => t.TabId).Skip(page * 10).Take(10)
			.Select(t => JsonSerializer.Serialize(new[] { t }, json))));
	}
});

app.MapMethods("/addTab.php", verbs, async (HttpRequest r) =>
{
	var f = await Fields(r);
	if (f("hash") != Md5(f("tab_name") + key))
		return Results.StatusCode(403);
	var now = DateTime.Now;
	lock (tabs)
	{
		var tab = new Tab(nextId++, new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second),
			f("tab_data"), f("tab_name"), f("tab_contributer"), f("tab_key"), 0, 0, f("device_id"));
		tabs.Add(tab);
		return Results.Text(tab.TabId.ToString());
	}
});

app.MapMethods("/deleteSong.php", verbs, async (HttpRequest r) =>
{
	var f = await Fields(r);
	if (f("hash") != Md5(f("device_id") + key))
		return Results.StatusCode(403);
	int.TryParse(f("tab_id"), out var id);
	lock (tabs)
	{
		var tab = tabs.Find(t => t.TabId == id);
		if (tab == null)
			return Results.NotFound();
		if (tab.DeviceId != f("device_id"))
			return Results.StatusCode(403);
		tabs.Remove(tab);
		return Results.Ok();
	}
});

app.MapMethods("/setRating.php", verbs, async (HttpRequest r) =>
{
	var f = await Fields(r);
	if (f("hash") != Md5(f("device_id") + key))
		return Results.StatusCode(403);
	int.TryParse(f("tab_id"), out var id);
	int.TryParse(f("tab_rating"), out var rating);
	lock (tabs)
	{
		var i = tabs.FindIndex(t => t.TabId == id);
		if (i < 0)
			return Results.NotFound();
		tabs[i] = tabs[i] with { TabRating = tabs[i].TabRating + rating, TabRaters = tabs[i].TabRaters + 1 };
		return Results.Ok();
	}
});

app.Run();

record Tab(int TabId, DateTime TabDate, string TabData, string TabName, string TabContributer, string TabKey,
	float TabRating, int TabRaters, string DeviceId);
