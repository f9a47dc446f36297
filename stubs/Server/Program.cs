// Stand-in for the app's backend servers: one ASP.NET Core program serving every address GaldeRix
// calls, each `scheme://host/path` reached as `/{host}/path` (see src/Constants.cs). Answers are
// computed from the request and the in-memory data loaded from seed.json; changes stay in memory.
// Every request prints exactly one line to stdout: `METHOD host function params: outcome`.
// Start: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080
// (env GALDERIX_SEED=path picks another seed file).
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using GaldeRix.Server;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();
var app = builder.Build();

var seedPath = Environment.GetEnvironmentVariable("GALDERIX_SEED");
if (string.IsNullOrWhiteSpace(seedPath))
    seedPath = Path.Combine(AppContext.BaseDirectory, "seed.json");
var store = Store.Load(seedPath);
var hubs = new HubServer(store, app.Lifetime.ApplicationStopping);
var api = new Api(store);

app.Lifetime.ApplicationStarted.Register(() =>
    Log.Line($"START stand-in server {string.Join(" ", app.Urls)}: seed {seedPath} " +
             $"members={store.Data.members.Count} pets={store.Data.pets.Count} hosts={string.Join(",", store.Data.callHosts.Select(h => h.host))}"));

app.Run(async ctx =>
{
    var path = (ctx.Request.Path.Value ?? "").Trim('/');
    var slash = path.IndexOf('/');
    var host = (slash < 0 ? path : path[..slash]).ToLowerInvariant();
    var rest = slash < 0 ? "" : path[(slash + 1)..];

    if (await hubs.TryHandle(ctx, host, rest))
        return;

    var q = new Query(ctx.Request.QueryString.Value);
    var (name, reply) = api.Dispatch(host, rest, q);
    Log.Line($"{ctx.Request.Method} {host} {name}{q.Describe()}: {reply.Outcome}");
    ctx.Response.StatusCode = reply.Status;
    if (reply.Body != null)
    {
        ctx.Response.ContentType = "application/json; charset=utf-8";
        await ctx.Response.WriteAsync(Json.Write(reply.Body));
    }
});

app.Run();

namespace GaldeRix.Server
{
    /// <summary>One line per request (or per hub push) on stdout.</summary>
    public static class Log
    {
        private static readonly object Gate = new();

        public static void Line(string line)
        {
            lock (Gate)
            {
                Console.Out.WriteLine(line);
                Console.Out.Flush();
            }
        }
    }

    public static class Json
    {
        public static readonly JsonSerializerOptions Options = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static string Write(object value) => JsonSerializer.Serialize(value, Options);
    }

    /// <summary>The query string in its order, decoded; lookups ignore case as ASP.NET does.</summary>
    public class Query
    {
        public readonly List<KeyValuePair<string, string>> Pairs = new();

        public Query(string raw)
        {
            foreach (var part in (raw ?? "").TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var eq = part.IndexOf('=');
                var key = Decode(eq < 0 ? part : part[..eq]);
                var value = eq < 0 ? "" : Decode(part[(eq + 1)..]);
                Pairs.Add(new(key, value));
            }
        }

        private static string Decode(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));

        /// <summary>
        /// A key given twice yields only its first value here, while ASP.NET's query collection
        /// gives both values.
        /// </summary>
        public string this[string key] => Pairs.FirstOrDefault(p => p.Key.Equals(key, StringComparison.OrdinalIgnoreCase)).Value;

        public bool Has(string key) => !string.IsNullOrWhiteSpace(this[key]);

        public long? Long(string key) => long.TryParse(this[key], NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : null;

        public int? Int(string key) => int.TryParse(this[key], NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : null;

        /// <summary>" k=v k2=v2" for the log, without postkey and funcion; values with spaces quoted.</summary>
        public string Describe()
        {
            var sb = new StringBuilder();
            foreach (var (k, v) in Pairs)
            {
                if (k.Equals("postkey", StringComparison.OrdinalIgnoreCase) || k.Equals("funcion", StringComparison.OrdinalIgnoreCase))
                    continue;
                sb.Append(' ').Append(k).Append('=').Append(Fmt(v));
            }
            return sb.ToString();
        }

        public static string Fmt(string v) => v != null && v.Any(c => char.IsWhiteSpace(c) || c == '"') ? "\"" + v.Replace("\"", "\\\"") + "\"" : v;
    }

    public record Reply(int Status, object Body, string Outcome)
    {
        public static Reply Ok(object body, string outcome) => new(200, body, outcome);

        /// <summary>The services' own status row: respuesta 1 is success, anything else failure.</summary>
        public static Reply Respuesta(int respuesta, string descripcion, string outcome, int status = 200) =>
            new(status, new[] { new { respuesta, descripcion } }, outcome);

        public static Reply Refused(string descripcion, int status = 200) => Respuesta(0, descripcion, (status == 200 ? "refused: " : $"refused {status}: ") + descripcion, status);
    }

    /// <summary>The HTTP endpoints of every host except the SignalR hubs.</summary>
    public class Api
    {
        private readonly Store _store;
        private int _sessions;

        public Api(Store store) => _store = store;

        public (string name, Reply reply) Dispatch(string host, string rest, Query q)
        {
            var page = rest.ToLowerInvariant();
            lock (_store.Lock)
            {
                switch (host)
                {
                    case "api.emergencyapp.example" when page.StartsWith("soswsdeploy/"):
                        page = page["soswsdeploy/".Length..];
                        if (page == "wsservicios.aspx")
                            return (q["funcion"] ?? page, Members(q));
                        return (page, Catalog(page, q));
                    case "mobileapps.petdata.example" when page == "soswsdeploy/wsservicios.aspx":
                        return (q["funcion"] ?? page, Pets(q));
                    case "webrtcserver.example" when page == "webrtc/createsession":
                        return ("createsession", CreateSession());
                }

                var callHost = _store.CallHostByApi(host);
                if (callHost != null && page == "adm/wsservicios.aspx")
                    return (q["funcion"] ?? page, Calls(callHost, q));

                return (rest == "" ? "/" : rest, new Reply(404, null, "not found"));
            }
        }

        // ---------------------------------------------------------------- members and catalogs

        private static object LoginRow(Member m) => new
        {
            m.idcliente,
            m.idclientepadre,
            m.nombre,
            m.apellido,
            m.documento,
            idmodulos = string.Join("-", m.servicios),
            m.timeoutllamada,
            m.idcallcenter,
            m.aceptoterminos,
            m.email,
            m.telefono,
            m.genero,
            fechanac = m.fechanac?.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture),
            m.aceptafamiliares
        };

        private Reply Catalog(string page, Query q)
        {
            var d = _store.Data;
            switch (page)
            {
                case "login.aspx":
                {
                    var apellido = Store.Fold(q["apellido"]);
                    var documento = (q["documento"] ?? "").Trim();
                    var m = apellido == "" || documento == "" ? null
                        : d.members.FirstOrDefault(x => Store.Fold(x.apellido) == apellido && x.documento == documento);
                    if (m == null)
                        return Reply.Ok(new[] { new { idcliente = -1 } }, "no member (idcliente -1)");
                    return Reply.Ok(new[] { LoginRow(m) },
                        $"member {m.idcliente} services={string.Join("-", m.servicios)} idcallcenter={m.idcallcenter} aceptoterminos={m.aceptoterminos} aceptafamiliares={m.aceptafamiliares}" +
                        (m.idclientepadre != null ? $" idclientepadre={m.idclientepadre}" : ""));
                }
                case "menu.aspx":
                    return Reply.Ok(d.menus.Select(m => new { m.idmenu, m.menu, m.tienesubmenu }), $"{d.menus.Count} catalogs");
                case "submenu.aspx":
                {
                    var id = q.Int("idmenu");
                    var items = d.submenus.Where(s => s.idmenu == id).Select(s => new { s.idsubmenu, s.nombresubmenu }).ToList();
                    return Reply.Ok(items, $"{items.Count} items" + (d.menus.Any(m => m.idmenu == id) ? "" : " (unknown menu)"));
                }
                case "detallemenu.aspx":
                {
                    var details = CatalogDetails(q);
                    if (q.Has("idfiltro"))
                        details = details.Where(x => x.idfiltro == q.Int("idfiltro"));
                    var list = details.Select(x => new { x.iddetalle, x.detalle }).ToList();
                    return Reply.Ok(list, $"{list.Count} details");
                }
                case "filtros.aspx":
                {
                    var ids = CatalogDetails(q).Where(x => x.idfiltro != null).Select(x => x.idfiltro.Value).Distinct().ToList();
                    var list = d.filters.Where(f => ids.Contains(f.idfiltro)).Select(f => new { f.idfiltro, f.filtro }).ToList();
                    return Reply.Ok(list, $"{list.Count} filters");
                }
                case "submenutexto.aspx":
                {
                    var id = q.Int("idsecciontexto");
                    var list = d.serviceItems.Where(s => s.idsecciontexto == id).Select(s => new { s.idsubmenutexto, s.submenutexto }).ToList();
                    return Reply.Ok(list, $"{list.Count} items");
                }
                case "detalletexto.aspx":
                {
                    var item = d.serviceItems.FirstOrDefault(s => s.idsubmenutexto == q.Int("idsubmenutexto"));
                    if (item == null)
                        return Reply.Ok(Array.Empty<object>(), "unknown item: 0 texts");
                    return Reply.Ok(new[] { new { item.idtexto, item.detalle } }, $"text {item.idtexto}");
                }
                default:
                    return new Reply(404, null, "not found");
            }
        }

        private IEnumerable<CatalogDetail> CatalogDetails(Query q)
        {
            if (q.Has("idmenu"))
                return _store.Data.catalogDetails.Where(x => x.idmenu != null && x.idmenu == q.Int("idmenu"));
            if (q.Has("idsubmenu"))
                return _store.Data.catalogDetails.Where(x => x.idsubmenu != null && x.idsubmenu == q.Int("idsubmenu"));
            return Enumerable.Empty<CatalogDetail>();
        }

        private Reply Members(Query q)
        {
            var d = _store.Data;
            var funcion = (q["funcion"] ?? "").ToLowerInvariant();
            switch (funcion)
            {
                case "consultafamiliares":
                {
                    var id = q.Long("idcliente");
                    var list = d.members.Where(m => m.idclientepadre != null && m.idclientepadre == id)
                        .Select(m => new { m.idcliente, nombrefam = m.nombre, apellidofam = m.apellido, documentofam = m.documento }).ToList();
                    return Reply.Ok(list, $"{list.Count} relatives" + (_store.Member(id ?? 0) == null ? " (unknown member)" : ""));
                }
                case "insertafamiliares":
                {
                    var parent = _store.Member(q.Long("idclientepadre") ?? 0);
                    if (parent == null) return Reply.Refused("titular inexistente");
                    if (parent.idclientepadre != null || parent.aceptafamiliares != 1) return Reply.Refused("el titular no puede agregar familiares");
                    if (!q.Has("apellidofam") || !q.Has("nombrefam") || !q.Has("documentofam")) return Reply.Refused("faltan datos del familiar");
                    if (d.members.Count(m => m.idclientepadre == parent.idcliente) >= 3) return Reply.Refused("límite de 3 familiares alcanzado");
                    var doc = q["documentofam"].Trim();
                    if (d.members.Any(m => m.documento == doc)) return Reply.Refused($"el documento {doc} ya está registrado");
                    var relative = new Member
                    {
                        idcliente = _store.NextMemberId(),
                        idclientepadre = parent.idcliente,
                        nombre = q["nombrefam"].Trim(),
                        apellido = q["apellidofam"].Trim(),
                        documento = doc,
                        servicios = parent.servicios.ToList(),
                        idcallcenter = parent.idcallcenter,
                        aceptoterminos = 0,
                        aceptafamiliares = 0,
                        timeoutllamada = parent.timeoutllamada
                    };
                    d.members.Add(relative);
                    return Reply.Respuesta(1, "familiar agregado", $"created relative {relative.idcliente} of {parent.idcliente}");
                }
                case "actualizafamiliares":
                {
                    var relative = _store.Member(q.Long("idcliente") ?? 0);
                    if (relative == null || relative.idclientepadre == null) return Reply.Refused("familiar inexistente");
                    if (!q.Has("apellidofam") || !q.Has("nombrefam") || !q.Has("documentofam")) return Reply.Refused("faltan datos del familiar");
                    var doc = q["documentofam"].Trim();
                    if (d.members.Any(m => m.documento == doc && m != relative)) return Reply.Refused($"el documento {doc} ya está registrado");
                    relative.apellido = q["apellidofam"].Trim();
                    relative.nombre = q["nombrefam"].Trim();
                    relative.documento = doc;
                    return Reply.Respuesta(1, "familiar actualizado", $"updated relative {relative.idcliente}");
                }
                case "eliminafamiliares":
                {
                    var relative = _store.Member(q.Long("idcliente") ?? 0);
                    if (relative == null || relative.idclientepadre == null) return Reply.Refused("familiar inexistente");
                    d.members.Remove(relative);
                    return Reply.Respuesta(1, "familiar eliminado", $"deleted relative {relative.idcliente}");
                }
                case "aceptoterminos":
                {
                    var m = _store.Member(q.Long("idcliente") ?? 0);
                    if (m == null) return Reply.Refused("cliente inexistente");
                    m.aceptoterminos = 1;
                    return Reply.Respuesta(1, "términos aceptados", $"terms accepted by {m.idcliente}");
                }
                case "actualizadatos":
                {
                    var m = _store.Member(q.Long("idcliente") ?? 0);
                    if (m == null) return Reply.Refused("cliente inexistente");
                    DateTime? fechanac = null;
                    if (q.Has("fechanac"))
                    {
                        if (!DateTime.TryParseExact(q["fechanac"].Trim(), "MM/dd/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var f))
                            return Reply.Refused("fecha de nacimiento inválida");
                        fechanac = f;
                    }
                    int? genero = null;
                    if (q.Has("genero"))
                    {
                        genero = q.Int("genero");
                        if (genero is not (1 or 2)) return Reply.Refused("género inválido");
                    }
                    m.email = q.Has("email") ? q["email"].Trim() : null;
                    m.telefono = q.Has("telefono") ? q["telefono"].Trim() : null;
                    m.genero = genero;
                    m.fechanac = fechanac;
                    return Reply.Respuesta(1, "datos actualizados", $"updated member {m.idcliente}");
                }
                default:
                    return Reply.Refused("función desconocida", 400);
            }
        }

        // ---------------------------------------------------------------- pets

        private static object PetRow(Pet p) => new
        {
            p.idmascota,
            p.nombremasc,
            p.raza,
            fechanacmasc = p.fechanacmasc?.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture),
            p.generomasc,
            p.idtipomascota
        };

        private Reply Pets(Query q)
        {
            var d = _store.Data;
            switch ((q["funcion"] ?? "").ToLowerInvariant())
            {
                case "consultatipomascota":
                    return Reply.Ok(d.petTypes.Select(t => new { t.idtipomascota, t.tipomascota }), $"{d.petTypes.Count} pet types");
                case "consultamascotas":
                {
                    var id = q.Long("idcliente");
                    var list = d.pets.Where(p => p.idcliente == id).Select(PetRow).ToList();
                    return Reply.Ok(list, $"{list.Count} pets" + (_store.Member(id ?? 0) == null ? " (unknown member)" : ""));
                }
                case "insertamascotas":
                {
                    var m = _store.Member(q.Long("idcliente") ?? 0);
                    if (m == null) return Reply.Refused("cliente inexistente");
                    if (d.pets.Count(p => p.idcliente == m.idcliente) >= 2) return Reply.Refused("límite de 2 mascotas alcanzado");
                    var pet = new Pet { idmascota = _store.NextPetId(), idcliente = m.idcliente };
                    var error = FillPet(pet, q);
                    if (error != null) return Reply.Refused(error);
                    d.pets.Add(pet);
                    return Reply.Respuesta(1, "mascota agregada", $"created pet {pet.idmascota} of {m.idcliente}");
                }
                case "actualizamascotas":
                {
                    var pet = d.pets.FirstOrDefault(p => p.idmascota == q.Int("idmascota"));
                    if (pet == null) return Reply.Refused("mascota inexistente");
                    var copy = new Pet { idmascota = pet.idmascota, idcliente = pet.idcliente };
                    var error = FillPet(copy, q);
                    if (error != null) return Reply.Refused(error);
                    d.pets[d.pets.IndexOf(pet)] = copy;
                    return Reply.Respuesta(1, "mascota actualizada", $"updated pet {pet.idmascota}");
                }
                case "eliminamascotas":
                {
                    var pet = d.pets.FirstOrDefault(p => p.idmascota == q.Int("idmascota"));
                    if (pet == null) return Reply.Refused("mascota inexistente");
                    d.pets.Remove(pet);
                    return Reply.Respuesta(1, "mascota eliminada", $"deleted pet {pet.idmascota}");
                }
                default:
                    return Reply.Refused("función desconocida", 400);
            }
        }

        private string FillPet(Pet pet, Query q)
        {
            if (!q.Has("nombremasc") || !q.Has("raza")) return "faltan datos de la mascota";
            if (!DateTime.TryParseExact((q["fechanacmasc"] ?? "").Trim(), "MM/dd/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var birth))
                return "fecha de nacimiento inválida";
            var gender = q.Int("generomasc");
            if (gender is not (1 or 2)) return "género inválido";
            var type = q.Int("idtipomascota");
            if (!_store.Data.petTypes.Any(t => t.idtipomascota == type)) return "tipo de mascota inválido";
            pet.nombremasc = q["nombremasc"].Trim();
            pet.raza = q["raza"].Trim();
            pet.fechanacmasc = birth;
            pet.generomasc = (short)gender.Value;
            pet.idtipomascota = type;
            return null;
        }

        // ---------------------------------------------------------------- doctors, vets, wellness

        private Reply Calls(CallHost h, Query q)
        {
            switch ((q["funcion"] ?? "").ToLowerInvariant())
            {
                case "listadoespecialidades":
                {
                    var programa = q.Int("idprograma");
                    var list = h.specialties.Where(s => programa == null || s.idprograma == programa)
                        .Select(s => new { s.idespecialidad, s.especialidad }).ToList();
                    return Reply.Ok(list, $"{list.Count} specialties");
                }
                case "medicodisponible":
                {
                    var specialty = q.Long("idespecialidad");
                    var excluded = (q["NOidmedico"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                        .Select(s => long.TryParse(s, out var v) ? v : -1).ToHashSet();
                    var test = q["test"] == "1";
                    var doctor = h.doctors.FirstOrDefault(x => x.idespecialidad == specialty && x.test == test && !excluded.Contains(x.idmedico));
                    if (doctor == null)
                        return Reply.Ok(Array.Empty<object>(), "none left" + (h.specialties.Any(s => s.idespecialidad == specialty) ? "" : " (unknown specialty)"));
                    return Reply.Ok(new[] { new { doctor.idmedico, doctor.nombre, doctor.apellido } },
                        $"doctor {doctor.idmedico} ({doctor.apellido}, answers {doctor.answer})");
                }
                case "calificarllamada":
                {
                    var id = q.Long("idllamada");
                    var rating = q.Int("calificacion");
                    var call = _store.Calls.FirstOrDefault(c => c.IdLlamada == id && c.HubHost == h.hubHost);
                    if (call == null) return Reply.Refused("llamada inexistente", 404);
                    if (rating is null or < 1 or > 5) return Reply.Refused("calificación inválida", 400);
                    var previous = call.Calificacion;
                    call.Calificacion = (short)rating.Value;
                    return Reply.Respuesta(1, "llamada calificada",
                        $"rated call {call.IdLlamada} (doctor {call.IdMedico} on {call.HubHost})" + (previous != null ? $", replacing {previous}" : ""));
                }
                case "altalog":
                {
                    var member = q.Long("idclienteidprograma");
                    var specialty = q.Long("idespecialidad");
                    var type = q.Int("idtipolog");
                    if (member is null or <= 0 || specialty is null or <= 0 || type is null or <= 0)
                        return Reply.Refused("datos de log incompletos");
                    _store.Logs.Add(new LogRecord(h.host, member.Value, specialty.Value, type.Value, q["reason"], DateTime.UtcNow));
                    return Reply.Respuesta(1, "log registrado", $"logged ({_store.Logs.Count} logs)");
                }
                default:
                    return Reply.Refused("función desconocida", 400);
            }
        }

        private Reply CreateSession()
        {
            var n = Interlocked.Increment(ref _sessions);
            var sessionId = $"sess-{n:D4}-{Guid.NewGuid().ToString("N")[..8]}";
            var token = $"tok-{n:D4}-{Guid.NewGuid():N}";
            return Reply.Ok(new { session_id = sessionId, token }, $"session {sessionId}");
        }
    }
}
