// Stand-in for the app's backend servers: the in-memory data, loaded from seed.json at start.
// Every change the app makes (relatives, pets, member data, terms, calls, ratings, logs) stays in
// memory for the life of the process. All access goes through Store.Lock.
using System.Text.Json;

namespace GaldeRix.Server;

public class Member
{
    public long idcliente { get; set; }
    public long? idclientepadre { get; set; }
    public string nombre { get; set; }
    public string apellido { get; set; }
    public string documento { get; set; }
    public List<int> servicios { get; set; } = new();
    public int? idcallcenter { get; set; }
    public short aceptoterminos { get; set; }
    public short aceptafamiliares { get; set; }
    public int? timeoutllamada { get; set; }
    public string email { get; set; }
    public string telefono { get; set; }
    public int? genero { get; set; }
    public DateTime? fechanac { get; set; }
}

public class PetType
{
    public int idtipomascota { get; set; }
    public string tipomascota { get; set; }
}

public class Pet
{
    public int idmascota { get; set; }
    public long idcliente { get; set; }
    public string nombremasc { get; set; }
    public string raza { get; set; }
    public DateTime? fechanacmasc { get; set; }
    public short? generomasc { get; set; }
    public int? idtipomascota { get; set; }
}

public class Menu
{
    public int idmenu { get; set; }
    public string menu { get; set; }
    public short tienesubmenu { get; set; }
}

public class Submenu
{
    public int idsubmenu { get; set; }
    public int idmenu { get; set; }
    public string nombresubmenu { get; set; }
}

public class Filter
{
    public int idfiltro { get; set; }
    public string filtro { get; set; }
}

public class CatalogDetail
{
    public int iddetalle { get; set; }
    public int? idmenu { get; set; }
    public int? idsubmenu { get; set; }
    public int? idfiltro { get; set; }
    public string detalle { get; set; }
}

public class ServiceItem
{
    public int idsubmenutexto { get; set; }
    public int idsecciontexto { get; set; }
    public string submenutexto { get; set; }
    public int idtexto { get; set; }
    public string detalle { get; set; }
}

public class Specialty
{
    public long idespecialidad { get; set; }
    public string especialidad { get; set; }
    public int? idprograma { get; set; }
}

public class Doctor
{
    public long idmedico { get; set; }
    public long idespecialidad { get; set; }
    public string nombre { get; set; }
    public string apellido { get; set; }
    /// <summary>confirm, decline, none or fail: how this doctor answers a hub call.</summary>
    public string answer { get; set; }
    public bool test { get; set; }
}

/// <summary>One backend that has specialties and doctors: its API host and the host of its hub.</summary>
public class CallHost
{
    public string host { get; set; }
    public string hubHost { get; set; }
    public string hub { get; set; }
    public string callMethod { get; set; }
    public List<Specialty> specialties { get; set; } = new();
    public List<Doctor> doctors { get; set; } = new();
}

public class Seed
{
    public int answerDelayMs { get; set; } = 2000;
    public long firstCallId { get; set; } = 5001;
    public List<Member> members { get; set; } = new();
    public List<PetType> petTypes { get; set; } = new();
    public List<Pet> pets { get; set; } = new();
    public List<Menu> menus { get; set; } = new();
    public List<Submenu> submenus { get; set; } = new();
    public List<Filter> filters { get; set; } = new();
    public List<CatalogDetail> catalogDetails { get; set; } = new();
    public List<ServiceItem> serviceItems { get; set; } = new();
    public List<CallHost> callHosts { get; set; } = new();
}

/// <summary>A call a doctor or vet accepted through a hub; the id is what the app rates.</summary>
public record CallRecord(long IdLlamada, string HubHost, long IdMedico, long IdCliente, DateTime At)
{
    public short? Calificacion { get; set; }
}

public record LogRecord(string Host, long IdCliente, long IdEspecialidad, int IdTipoLog, string Reason, DateTime At);

public class Store
{
    public readonly object Lock = new();
    public Seed Data { get; }
    public List<CallRecord> Calls { get; } = new();
    public List<LogRecord> Logs { get; } = new();
    private long _nextCallId;

    private Store(Seed seed)
    {
        Data = seed;
        _nextCallId = seed.firstCallId;
    }

    public static Store Load(string path)
    {
        var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true, ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
        var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(path), options);
        return new Store(seed);
    }

    public Member Member(long id) => Data.members.FirstOrDefault(m => m.idcliente == id);

    public CallHost CallHostByApi(string host) => Data.callHosts.FirstOrDefault(h => h.host.Equals(host, StringComparison.OrdinalIgnoreCase));

    public CallHost CallHostByHub(string host) => Data.callHosts.FirstOrDefault(h => h.hubHost.Equals(host, StringComparison.OrdinalIgnoreCase));

    /// <summary>Records a call a doctor accepted and returns its new id (one sequence for every host).</summary>
    public CallRecord NewCall(string hubHost, long doctorId, long memberId)
    {
        var call = new CallRecord(_nextCallId++, hubHost, doctorId, memberId, DateTime.UtcNow);
        Calls.Add(call);
        return call;
    }

    public long NextMemberId() => Data.members.Count == 0 ? 1001 : Math.Max(1001, Data.members.Max(m => m.idcliente) + 1);

    public int NextPetId() => Data.pets.Count == 0 ? 701 : Data.pets.Max(p => p.idmascota) + 1;

    /// <summary>Surnames match in any case and with or without Spanish accents.</summary>
    public static string Fold(string s)
    {
        if (s == null) return "";
        var upper = s.Trim().ToUpperInvariant();
        var chars = upper.Select(c => c switch
        {
            'Á' or 'À' or 'Ä' => 'A',
            'É' or 'È' or 'Ë' => 'E',
            'Í' or 'Ì' or 'Ï' => 'I',
            'Ó' or 'Ò' or 'Ö' => 'O',
            'Ú' or 'Ù' or 'Ü' => 'U',
            _ => c
        });
        return new string(chars.ToArray());
    }
}
