// Stand-in (stub) do servidor GLPI, que não se tem nesta máquina: serve em memória, a partir de seed.json,
// o subconjunto da API REST do GLPI que os serviços usam. Também faz as vezes do serviço de login: POST /token dá o JWT das APIs.
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

var app = WebApplication.CreateBuilder(args).Build();
var itens = new Dictionary<string, List<JsonObject>>(StringComparer.OrdinalIgnoreCase);
foreach (var (tipo, lista) in JsonNode.Parse(File.ReadAllText(Path.Combine(app.Environment.ContentRootPath, "seed.json")),
             documentOptions: new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip }).AsObject())
    itens[tipo] = lista.AsArray().Select(x => x.AsObject()).ToList();
var sessoes = new Dictionary<string, JsonObject>();
var trava = new SemaphoreSlim(1);

List<JsonObject> Lista(string tipo) => itens.TryGetValue(tipo, out var lista) ? lista : itens[tipo] = new List<JsonObject>();
int NovoId(string tipo) => Lista(tipo).Select(x => (int)x["id"]).DefaultIfEmpty().Max() + 1;
JsonObject Item(string tipo, int id) => Lista(tipo).FirstOrDefault(x => (int)x["id"] == id);
IResult Erro(int status, string codigo, string mensagem) => Results.Json(new[] { codigo, mensagem }, statusCode: status);
IResult NaoEncontrado() => Erro(404, "ERROR_ITEM_NOT_FOUND", "Item not found");
JsonObject Entrar(string login, string senha) => Lista("User").FirstOrDefault(x =>
    (string)x["name"] == login && (string)x["password"] == senha && (int?)x["is_active"] == 1 && (int?)x["is_deleted"] != 1);
string AbrirSessao(JsonObject usuario)
{
    var token = Guid.NewGuid().ToString("N");
    sessoes[token] = usuario;
    return token;
}

app.Use(async (contexto, proximo) =>
{
    await trava.WaitAsync();
    try
    {
        if (contexto.Request.Path.StartsWithSegments("/apirest.php") && contexto.Request.Path != "/apirest.php/initSession"
            && !sessoes.ContainsKey(contexto.Request.Headers["Session-Token"].ToString()))
            await Erro(401, "ERROR_SESSION_TOKEN_INVALID", "session_token seems invalid").ExecuteAsync(contexto);
        else
            await proximo();
    }
    finally { trava.Release(); }
});

app.MapGet("/apirest.php/initSession", (HttpRequest requisicao) =>
{
    var basico = requisicao.Headers.Authorization.ToString().Split(' ').Last();
    var credenciais = Encoding.UTF8.GetString(Convert.FromBase64String(basico)).Split(':', 2);
    var usuario = Entrar(credenciais[0], credenciais.Last());
    return usuario == null ? Erro(401, "ERROR_GLPI_LOGIN", "Incorrect username or password") : Results.Json(new { session_token = AbrirSessao(usuario) });
});

app.MapGet("/apirest.php/{tipo}", (string tipo, string range) =>
{
    var limites = (range ?? "0-49").Split('-').Select(int.Parse).ToArray();
    return Results.Json(Lista(tipo).Where(x => (int?)x["is_deleted"] != 1).Skip(limites[0]).Take(limites[1] - limites[0] + 1));
});

app.MapGet("/apirest.php/{tipo}/{id:int}", (string tipo, int id) => Item(tipo, id) is { } item ? Results.Json(item) : NaoEncontrado());

app.MapGet("/apirest.php/{tipo}/{id:int}/{subtipo}", (string tipo, int id, string subtipo) =>
    Results.Json(Lista(subtipo).Where(x => (int?)x[tipo.ToLower() + "s_id"] == id)));

app.MapPost("/apirest.php/{tipo}", (string tipo, JsonObject corpo, HttpRequest requisicao) =>
{
    var item = corpo["input"].DeepClone().AsObject();
    item["id"] = NovoId(tipo);
    item["entities_id"] ??= sessoes[requisicao.Headers["Session-Token"]]["entities_id"]?.DeepClone();
    if (tipo.Equals("Ticket", StringComparison.OrdinalIgnoreCase))
    {
        item["status"] ??= 1;
        item["date"] ??= DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        if (item.Remove("_users_id_requester", out var requerente))
            Lista("Ticket_User").Add(new JsonObject { ["id"] = NovoId("Ticket_User"), ["tickets_id"] = item["id"].DeepClone(), ["users_id"] = requerente, ["type"] = 1 });
    }
    Lista(tipo).Add(item);
    return Results.Json(new { id = item["id"], message = "" }, statusCode: 201);
});

app.MapPut("/apirest.php/{tipo}/{id:int}", (string tipo, int id, JsonObject corpo) =>
{
    if (Item(tipo, id) is not { } item)
        return NaoEncontrado();
    foreach (var (campo, valor) in corpo["input"].AsObject())
        item[campo] = valor?.DeepClone();
    item["id"] = id;
    return Results.Json(new[] { new JsonObject { [id.ToString()] = true, ["message"] = "" } });
});

app.MapPost("/token", (JsonObject corpo) =>
{
    var usuario = Entrar((string)corpo["login"], (string)corpo["senha"]);
    if (usuario == null)
        return Results.Unauthorized();
    var perfil = (string)Item("Profile", (int)usuario["profiles_id"])["name"];
    var token = new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
    {
        Claims = new Dictionary<string, object>
        {
            ["sessionTokenGlpi"] = AbrirSessao(usuario),
            ["jti"] = usuario["id"].ToString(),
            ["nomeUsuario"] = (string)usuario["name"],
            ["entidade"] = (string)Item("Entity", (int)usuario["entities_id"])["name"],
            ["perfilUsuario"] = perfil,
            ["role"] = perfil
        },
        Expires = DateTime.UtcNow.AddHours(8),
        SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(app.Configuration["Jwt:Chave"])), SecurityAlgorithms.HmacSha256)
    });
    return Results.Json(new { token });
});

app.Run();
