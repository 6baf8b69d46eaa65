// Stand-in for the game's server code on Kii Cloud (the function "main", 12 commands) and for Kii's user
// accounts. It keeps each user's data in a JSON file under EngineHost.DataPath/kii-server, and takes costs
// and rewards from the game's own property sheets (the property bundle folder). A new user starts with the
// princess and the units of rarity 1 (the party of the first quest); the free gacha "first" draws distinct
// units. Contract: the request { cmd, sv, sid, av, seq, dev, ev, params } and the answer { result, message,
// timestamp, commandTime, maintenanceBegin, maintenanceEnd, userData (version 5), returnValues } of
// ExecuteServerCodeCommand.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using JsonOrg;
using UnityEngine;

namespace KiiCorp.Cloud.Storage
{
    public static class ServerCode
    {
        /// <summary>The result codes the client knows (Forest.NetworkResult).</summary>
        enum Result { Success = 0, ParseError, Unknown, InternalError, OldVersion, NetworkError, InvalidRequest, UserNotFound, InvalidSessionID, SessionTimeout, Authorization, AccountBanned, Maintenance, MaintenanceEnd, PostIsEmpty, InvalidMovingID, Verification }

        class Failure : Exception
        {
            public Failure(Result code, string message) : base(message) { Code = code; }
            public Result Code { get; private set; }
        }

        public class UnitRecord
        {
            public int exp { get; set; }
            public int awakeness { get; set; }
        }

        public class LevelRecord
        {
            public int tryCount { get; set; }
            public int clearCount { get; set; }
            public int starMask { get; set; }
        }

        public class UserRecord
        {
            public string id { get; set; }
            public string token { get; set; }
            public string displayName { get; set; }
            public string sessionID { get; set; }
            public long timestamp { get; set; }
            public int giftJems { get; set; }
            public int purchasedJems { get; set; }
            public int apAtLastUpdate { get; set; }
            public long apLastUpdateTime { get; set; }
            public long lastLoginTime { get; set; }
            public long loginSeriesBeginTime { get; set; }
            public int loginBonus { get; set; }
            public long? apCostCutBeginTime { get; set; }
            public long? bonusBoostBeginTime { get; set; }
            public int[] eventFlags { get; set; } = new int[2];
            public bool freeGachaEnd { get; set; }
            public bool bannerView { get; set; } = true;
            public Dictionary<string, UnitRecord> units { get; set; } = new Dictionary<string, UnitRecord>();
            public Dictionary<string, LevelRecord[]> clears { get; set; } = new Dictionary<string, LevelRecord[]>();
            public List<string> receipts { get; set; } = new List<string>();
            public List<string> pushTokens { get; set; } = new List<string>();
            public string movingID { get; set; }
            public int continueCount { get; set; }
            public string questLevel { get; set; }
            public int questDifficulty { get; set; }
            public List<string> questParty { get; set; }
            public bool questExpBoost { get; set; }
            public string questCapture { get; set; }
        }

        const int BuildNumber = 5;
        const int ServerCodeVersion = 3;
        const int DefaultMaxAp = 50;
        const int MaxApSteps = 5;
        const int ApHealSeconds = 5 * 60;
        static readonly int[] LoginBonusTable = { 1, 1, 2, 2, 2, 3, 3, 3 };
        static readonly System.Random s_random = new System.Random();

        /// <summary>The folder of the game's asset bundles (sheets and levels); found above the program when not set.</summary>
        public static string BundleFolder { get; set; }

        /// <summary>The key the store stand-in signs its receipts with.</summary>
        public const string ReceiptKey = "forest-store-stand-in";

        static string Folder
        {
            get
            {
                var folder = Path.Combine(EngineHost.DataPath, "kii-server");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        /// <summary>Kii's user accounts: id and access token.</summary>
        public static class Accounts
        {
            public static KeyValuePair<string, string> Register(string displayName)
            {
                var user = new UserRecord { id = Guid.NewGuid().ToString("N"), token = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N"), displayName = displayName };
                Save(user);
                return new KeyValuePair<string, string>(user.id, user.token);
            }

            public static string FindByToken(string token)
            {
                return All().Where(u => u.token == token).Select(u => u.id).FirstOrDefault();
            }

            public static void InstallPush(string id, string deviceToken, string deviceType)
            {
                var user = Load(id);
                if (!user.pushTokens.Contains(deviceToken)) { user.pushTokens.Add(deviceToken); }
                Save(user);
            }

            /// <summary>A user's stored data (for the host and tests to look at).</summary>
            public static UserRecord Find(string id) { return File.Exists(UserFile(id)) ? Load(id) : null; }
        }

        static string UserFile(string id) { return Path.Combine(Folder, id + ".json"); }

        static UserRecord Load(string id) { return JsonSerializer.Deserialize<UserRecord>(File.ReadAllText(UserFile(id))); }

        static void Save(UserRecord user) { File.WriteAllText(UserFile(user.id), JsonSerializer.Serialize(user)); }

        static IEnumerable<UserRecord> All() { return Directory.GetFiles(Folder, "*.json").Select(f => Load(Path.GetFileNameWithoutExtension(f))); }

        static long Now { get { return DateTimeOffset.Now.ToUnixTimeMilliseconds(); } }

        static DateTime LocalDate(long ms) { return DateTimeOffset.FromUnixTimeMilliseconds(ms).LocalDateTime.Date; }

        /// <summary>Runs the server code for the user; the value is what the function returns.</summary>
        internal static JsonObject Execute(string entry, string userId, JsonObject request)
        {
            if (entry != "main") { throw new NotFoundException("server code entry " + entry + " not found"); }
            var begin = Now;
            var user = Load(userId);
            var answer = new JsonObject();
            JsonObject values = null;
            Result code = Result.Success;
            string message = null;
            try
            {
                var cmd = request.GetString("cmd");
                if (request.GetInt("sv") != BuildNumber || request.GetInt("av") != ServerCodeVersion) { throw new Failure(Result.OldVersion, "old client"); }
                if (cmd != "Create" && cmd != "Login" && request.GetString("sid") != user.sessionID) { throw new Failure(Result.InvalidSessionID, "invalid session"); }
                // The flags a client sends once it has the user's data (not with the commands that begin a session).
                if (!request.IsNull("ev") && cmd != "Create" && cmd != "Login" && cmd != "StartGame")
                {
                    var ev = request.GetJsonArray("ev");
                    user.eventFlags = Enumerable.Range(0, ev.Length()).Select(ev.GetInt).ToArray();
                }
                values = Run(cmd, user, request.IsNull("params") ? new JsonObject() : request.GetJsonObject("params"));
                Save(user);
            }
            catch (Failure f)
            {
                code = f.Code;
                message = f.Message;
                user = Load(userId);
            }
            catch (JsonOrg.JsonException ex)
            {
                code = Result.InvalidRequest;
                message = ex.Message;
                user = Load(userId);
            }
            answer.Put("result", (int)code);
            answer.Put("message", message);
            answer.Put("timestamp", Now);
            answer.Put("commandTime", Now - begin);
            answer.Put("maintenanceBegin", DateTimeOffset.Now.AddYears(2).ToUnixTimeMilliseconds());
            answer.Put("maintenanceEnd", DateTimeOffset.Now.AddYears(2).ToUnixTimeMilliseconds());
            answer.Put("userData", UserData(user));
            answer.Put("returnValues", values);
            return answer;
        }

        static JsonObject Run(string cmd, UserRecord user, JsonObject p)
        {
            var values = new JsonObject();
            switch (cmd)
            {
                case "Create":
                    user.timestamp = user.apLastUpdateTime = Now;
                    user.apAtLastUpdate = MaxAp(user);
                    user.loginBonus += Login(user);
                    foreach (var starter in Sheet("unit").Where(u => u.GetProperty("class").GetString() == "princess" || Rarity(u) == 1)) { Join(user, starter.GetProperty("symbol").GetString()); }
                    user.sessionID = Guid.NewGuid().ToString("N");
                    return values.Put("sessionID", user.sessionID);
                case "Login":
                    // The title shows what the login gave: the day's bonus is credited at once, nothing is posted.
                    var gained = Login(user);
                    user.giftJems += gained;
                    user.sessionID = Guid.NewGuid().ToString("N");
                    return values.Put("loginBonus", gained).Put("sessionID", user.sessionID);
                case "Refresh":
                    return null;
                case "GetItem":
                    // A day that changed while the app was running gives its bonus here, with what is posted.
                    var received = Login(user) + user.loginBonus;
                    if (received == 0) { throw new Failure(Result.PostIsEmpty, "nothing posted"); }
                    user.giftJems += received;
                    user.loginBonus = 0;
                    return values.Put("loginBonus", received);
                case "Gacha":
                    return values.Put("units", Gacha(user, p.GetString("g")));
                case "BeginQuest":
                    return values.Put("captureIndex", BeginQuest(user, p));
                case "EndQuest":
                    EndQuest(user, p);
                    return null;
                case "Continue":
                    Charge(user, Record("jem_cost", "continue").GetProperty("jemCost").GetInt32());
                    user.continueCount += 1;
                    return values.Put("continueCount", user.continueCount);
                case "ApHeal":
                    // As the client's confirmation says: the AP now plus a full AP.
                    Charge(user, Record("jem_cost", "ap_heal").GetProperty("jemCost").GetInt32());
                    SetAp(user, CurrentAp(user) + MaxAp(user));
                    return null;
                case "BuyItem":
                    BuyItem(user, p);
                    return null;
                case "Move":
                    user.movingID = s_random.Next(10000000, 99999999).ToString();
                    return values.Put("movingID", user.movingID);
                case "Restore":
                    var moved = All().FirstOrDefault(u => u.movingID != null && u.movingID == p.GetString("m"));
                    if (moved == null) { throw new Failure(Result.InvalidMovingID, "unknown moving id"); }
                    moved.movingID = null;
                    Save(moved);
                    return values.Put("token", moved.token);
                default:
                    throw new Failure(Result.InvalidRequest, "unknown command " + cmd);
            }
        }

        /// <summary>Daily login: the series goes on from yesterday, else starts again; the bonus of a new day, 0 on the same day.</summary>
        static int Login(UserRecord user)
        {
            var today = DateTime.Now.Date;
            var last = LocalDate(user.lastLoginTime);
            var bonus = 0;
            if (today != last)
            {
                if ((today - last).Days != 1) { user.loginSeriesBeginTime = Now; }
                var day = (today - LocalDate(user.loginSeriesBeginTime)).Days;
                bonus = LoginBonusTable[Math.Min(day, LoginBonusTable.Length - 1)];
            }
            user.lastLoginTime = Now;
            return bonus;
        }

        static JsonArray Gacha(UserRecord user, string symbol)
        {
            // A user's first premium draw is the free one ("first").
            var first = symbol == "first" || (symbol == "premium_x1" && !user.freeGachaEnd);
            var gacha = Record("gacha", first ? "first" : symbol);
            if (first)
            {
                if (user.freeGachaEnd) { throw new Failure(Result.InvalidRequest, "the free gacha is done"); }
                user.freeGachaEnd = true;
            }
            else
            {
                Charge(user, gacha.GetProperty("jemCost").GetInt32());
            }
            var weights = gacha.GetProperty("weights").EnumerateArray().Select(w => w.GetInt32()).ToArray();
            var candidates = Sheet("unit").Where(u => Rarity(u) < weights.Length && weights[Rarity(u)] > 0
                && (!first || (u.TryGetProperty("firstGacha", out var f) && f.GetBoolean()))).ToList();
            if (candidates.Count == 0) { throw new Failure(Result.InternalError, "no unit to draw"); }
            var drawn = new JsonArray();
            for (int i = 0; i < gacha.GetProperty("count").GetInt32() && candidates.Count > 0; ++i)
            {
                var total = candidates.Sum(u => weights[Rarity(u)]);
                var pick = s_random.Next(total);
                var unit = candidates.First(u => (pick -= weights[Rarity(u)]) < 0);
                if (first) { candidates.Remove(unit); }
                Join(user, unit.GetProperty("symbol").GetString());
                drawn.Put(unit.GetProperty("shortName").GetString());
            }
            return drawn;
        }

        static int Rarity(JsonElement unit) { return unit.TryGetProperty("rarity", out var r) ? r.GetInt32() : 0; }

        /// <summary>A new unit joins at level 1; one already owned is awakened (up to 5).</summary>
        static void Join(UserRecord user, string symbol)
        {
            UnitRecord unit;
            if (user.units.TryGetValue(symbol, out unit)) { unit.awakeness = Math.Min(unit.awakeness + 1, 5); }
            else { user.units[symbol] = new UnitRecord(); }
        }

        static int BeginQuest(UserRecord user, JsonObject p)
        {
            var level = p.GetString("l");
            var difficulty = p.GetInt("d");
            var quest = Record("quest", level);
            var members = p.GetJsonArray("p");
            var party = Enumerable.Range(0, members.Length()).Select(i => SymbolOf(members.GetString(i))).ToList();
            if (party.Any(s => !user.units.ContainsKey(s))) { throw new Failure(Result.InvalidRequest, "a member is not owned"); }
            var cost = quest.GetProperty("cost")[difficulty].GetInt32();
            if (user.apCostCutBeginTime.HasValue && LocalDate(user.apCostCutBeginTime.Value) == DateTime.Now.Date) { cost /= 2; }
            if (p.GetBoolean("a"))
            {
                Charge(user, Record("jem_cost", "ap_heal").GetProperty("jemCost").GetInt32());
                SetAp(user, MaxAp(user));
            }
            if (p.GetBoolean("e")) { Charge(user, Record("jem_cost", "boost").GetProperty("jemCost").GetInt32()); }
            var ap = CurrentAp(user);
            if (ap < cost && !p.GetBoolean("f")) { throw new Failure(Result.InvalidRequest, "AP is short"); }
            SetAp(user, Math.Max(0, ap - cost));
            LevelRecord[] clears;
            if (!user.clears.TryGetValue(level, out clears)) { user.clears[level] = clears = new[] { new LevelRecord(), new LevelRecord(), new LevelRecord() }; }
            clears[difficulty].tryCount += 1;
            user.questLevel = level;
            user.questDifficulty = difficulty;
            user.questParty = party;
            user.questExpBoost = p.GetBoolean("e");
            user.questCapture = null;
            var enemies = LevelEnemies(level).ToList();
            var rate = quest.GetProperty("captureRate")[difficulty].GetInt32();
            var index = enemies.Count > 0 && s_random.Next(100) < rate ? s_random.Next(enemies.Count) : -1;
            if (index >= 0) { user.questCapture = Capture(enemies[index]); }
            return user.questCapture == null ? -1 : index;
        }

        static void EndQuest(UserRecord user, JsonObject p)
        {
            var level = p.GetString("l");
            var difficulty = p.GetInt("d");
            if (user.questLevel != level || user.questDifficulty != difficulty) { throw new Failure(Result.InvalidRequest, "the quest was not begun"); }
            var clear = user.clears[level][difficulty];
            if (p.GetInt("g") == 0)
            {
                var quest = Record("quest", level);
                var stars = p.GetInt("s");
                var newStars = stars & ~clear.starMask;
                clear.clearCount += 1;
                clear.starMask |= stars;
                for (int i = 0; i < 3; ++i)
                {
                    if ((newStars & (1 << i)) != 0) { user.giftJems += quest.GetProperty("jems")[i].GetInt32(); }
                }
                var treasure = quest.TryGetProperty("treasure", out var t) ? t.GetString() : null;
                if ((newStars & 4) != 0 && !string.IsNullOrEmpty(treasure))
                {
                    if (user.units.ContainsKey(treasure) && user.units[treasure].awakeness >= 5) { user.giftJems += 10; }
                    else { Join(user, treasure); }
                }
                var exp = quest.GetProperty("exp")[difficulty].GetInt32();
                var gained = exp + (user.questExpBoost ? exp : 0) + (user.bonusBoostBeginTime.HasValue && LocalDate(user.bonusBoostBeginTime.Value) == DateTime.Now.Date ? exp : 0);
                var dead = p.GetJsonArray("p");
                var deadSymbols = Enumerable.Range(0, dead.Length()).Select(i => SymbolOf(dead.GetString(i))).ToList();
                foreach (var member in user.questParty.Where(m => !deadSymbols.Contains(m))) { user.units[member].exp += gained; }
                if (user.questCapture != null) { Join(user, user.questCapture); }
            }
            user.questLevel = null;
        }

        static void BuyItem(UserRecord user, JsonObject p)
        {
            var item = Record("shop_item", p.GetString("s"));
            var receipt = p.GetJsonObject("r");
            var data = receipt.GetString("d");
            if (receipt.GetString("s") != Sign(data)) { throw new Failure(Result.Verification, "bad receipt signature"); }
            var order = new JsonObject(data);
            if (order.GetString("productId") != item.GetProperty("android_productID").GetString()) { throw new Failure(Result.Verification, "the receipt is for another product"); }
            var orderId = order.GetString("orderId");
            if (user.receipts.Contains(orderId)) { return; }
            user.receipts.Add(orderId);
            user.purchasedJems += item.GetProperty("count").GetInt32() + (item.TryGetProperty("omake", out var o) ? o.GetInt32() : 0);
            if (p.GetString("s") == "banner_off") { user.bannerView = false; }
        }

        /// <summary>The signature the store stand-in puts on a receipt.</summary>
        public static string Sign(string data)
        {
            return Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(ReceiptKey + data)));
        }

        static void Charge(UserRecord user, int jems)
        {
            if (user.giftJems + user.purchasedJems < jems) { throw new Failure(Result.InvalidRequest, "jems are short"); }
            var fromGift = Math.Min(user.giftJems, jems);
            user.giftJems -= fromGift;
            user.purchasedJems -= jems - fromGift;
        }

        /// <summary>The client's rule: 50 + 5 a cleared chapter (normal).</summary>
        static int MaxAp(UserRecord user)
        {
            var cleared = Sheet("chapter").Count(c => c.GetProperty("levels").EnumerateArray().All(l =>
                user.clears.ContainsKey(l.GetString()) && user.clears[l.GetString()][0].clearCount > 0));
            return DefaultMaxAp + cleared * MaxApSteps;
        }

        /// <summary>The client's rule: +1 every 5 minutes up to the max; more than the max stays.</summary>
        static int CurrentAp(UserRecord user)
        {
            var max = MaxAp(user);
            if (user.apAtLastUpdate >= max) { return user.apAtLastUpdate; }
            var steps = (int)((Now - user.apLastUpdateTime) / 1000 / ApHealSeconds);
            return Math.Min(user.apAtLastUpdate + steps, max);
        }

        static void SetAp(UserRecord user, int ap)
        {
            user.apAtLastUpdate = ap;
            user.apLastUpdateTime = Now;
        }

        static JsonObject UserData(UserRecord user)
        {
            var units = new JsonArray();
            foreach (var u in user.units) { units.Put(new JsonObject().Put("symbol", u.Key).Put("exp", u.Value.exp).Put("awakeness", u.Value.awakeness)); }
            var clears = new JsonArray();
            foreach (var c in user.clears)
            {
                var table = new JsonArray();
                foreach (var l in c.Value) { table.Put(new JsonObject().Put("tryCount", l.tryCount).Put("clearCount", l.clearCount).Put("starMask", l.starMask).Put("minSteps", 0)); }
                clears.Put(new JsonObject().Put("symbol", c.Key).Put("levelClearInfoTable", table));
            }
            var flags = new JsonArray();
            foreach (var f in user.eventFlags) { flags.Put(f); }
            return new JsonObject()
                .Put("version", 5)
                .Put("playerID", user.id.Substring(0, 9))
                .Put("timestamp", Now)
                .Put("giftJems", user.giftJems)
                .Put("purchasedJems", user.purchasedJems)
                .Put("apAtLastUpdate", user.apAtLastUpdate)
                .Put("apLastUpdateTime", user.apLastUpdateTime)
                .Put("lastLoginTime", user.lastLoginTime)
                .Put("loginSeriesBeginTime", user.loginSeriesBeginTime)
                .Put("loginBonus", user.loginBonus)
                .Put("apCostCutBeginTime", user.apCostCutBeginTime)
                .Put("bonusBoostBeginTime", user.bonusBoostBeginTime)
                .Put("eventFlags", flags)
                .Put("freeGachaEnd", user.freeGachaEnd)
                .Put("bannerView", user.bannerView)
                .Put("units", units)
                .Put("stageClearInfos", clears);
        }

        static string BundleRoot
        {
            get
            {
                if (BundleFolder != null) { return BundleFolder; }
                for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                {
                    var folder = Path.Combine(dir.FullName, "001_Assets", "src", "Assets", "AssetBundles");
                    if (Directory.Exists(folder)) { return BundleFolder = folder; }
                }
                throw new Failure(Result.InternalError, "the game's bundle folder is not found");
            }
        }

        /// <summary>A property sheet's records (gzprpj format).</summary>
        static IEnumerable<JsonElement> Sheet(string name)
        {
            var text = File.ReadAllText(Path.Combine(BundleRoot, "property", name + ".json"));
            return JsonDocument.Parse(text).RootElement.GetProperty("records").EnumerateArray().ToList();
        }

        static JsonElement Record(string sheet, string key)
        {
            foreach (var r in Sheet(sheet))
            {
                if (r.EnumerateObject().First().Value.ToString() == key) { return r; }
            }
            throw new Failure(Result.InvalidRequest, sheet + ": " + key + " not found");
        }

        static string SymbolOf(string shortName)
        {
            var unit = Sheet("unit").FirstOrDefault(u => u.GetProperty("shortName").GetString() == shortName);
            if (unit.ValueKind == JsonValueKind.Undefined) { throw new Failure(Result.InvalidRequest, "unknown unit " + shortName); }
            return unit.GetProperty("symbol").GetString();
        }

        /// <summary>The enemies of a level in their order of appearance (wave by wave).</summary>
        static IEnumerable<string> LevelEnemies(string level)
        {
            var file = Path.Combine(BundleRoot, "levels", level.ToLower(), "level.json");
            if (!File.Exists(file)) { return Enumerable.Empty<string>(); }
            return JsonDocument.Parse(File.ReadAllText(file)).RootElement.GetProperty("records").EnumerateArray()
                .SelectMany(w => w.GetProperty("enemies").EnumerateArray()).Select(e => e.GetProperty("enemyType").GetString()).ToList();
        }

        /// <summary>The unit a defeated enemy joins as, or null.</summary>
        static string Capture(string enemy)
        {
            var unit = Sheet("unit").FirstOrDefault(u => u.GetProperty("symbol").GetString() == enemy);
            if (unit.ValueKind == JsonValueKind.Undefined || !unit.TryGetProperty("capture", out var c)) { return null; }
            return string.IsNullOrEmpty(c.GetString()) ? null : c.GetString();
        }
    }
}
