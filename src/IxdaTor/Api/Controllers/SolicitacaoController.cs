/*
 * Lets a client administrator ask for a new user in GLPI, lists the inactive users of the caller's
 * entity, and lets an administrator accept or reject such a request. All three actions read the
 * GLPI session token from the caller's "sessionTokenGlpi" claim, answer 401 when it is missing,
 * and pass it to the service calls. A request creates the user inactive and then opens a ticket
 * whose title holds "(id - N)". The answer endpoint later finds that ticket by the same text and
 * changes its status, so the two title formats must stay in step. Lookup failures become 404, and
 * other exceptions become 400 with the exception message.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Domain.Requests.Glpi;
using Domain.Responses.Glpi;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Service.ApiServices.Glpi;
using Service.ViewModels;

namespace IxdaTor.Api.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    [Produces("application/json")]
    public class SolicitacaoController : ControllerBase
    {
        /// <summary>
        /// Each service is built with new in the constructor. ASP.NET Core creates a controller per
        /// request by default, so each request gets its own set of service instances.
        /// </summary>
        private readonly EmailGlpiService _emailUsuarioGlpiService;
        private readonly SolicitarCadUsuarioGlpiService _solicitarCadUsuarioGlpiService;
        private readonly UsuarioGlpiService _usuarioGlpiService;
        private readonly ChamadoGlpiService _chamadoGlpiService;
        private readonly TipoOrigemChamadoGlpiService _tipoOrigemChamadoGlpiService;

        public SolicitacaoController()
        {
            _emailUsuarioGlpiService = new EmailGlpiService();
            _solicitarCadUsuarioGlpiService = new SolicitarCadUsuarioGlpiService();
            _usuarioGlpiService = new UsuarioGlpiService();
            _chamadoGlpiService = new ChamadoGlpiService();
            _tipoOrigemChamadoGlpiService = new TipoOrigemChamadoGlpiService();
        }

        /// <summary>
        /// Checks that the entity, profile and title exist in GLPI, that the entity's name equals
        /// the caller's "entidade" claim, and that the login is unused. It then creates the user
        /// and opens a ticket describing the request. These checks run before anything is written,
        /// so a 404, 409 or 422 from them leaves GLPI unchanged.
        /// </summary>
        [Authorize(Roles = "Cliente-Adm")]
        [HttpPost("CadastrarUsuarioInativo")]
        public async Task<IActionResult> SolicitarCadastroUsuario(UsuarioViewModel usuarioViewModel)
        {
            try
            {
                // The rule applies only when Celular is not null. For example, Celular "1199" with
                // Telefone "1199" returns 422, while a null Celular passes even when both phones
                // are null.
                if((usuarioViewModel.Celular != null && usuarioViewModel.Celular == usuarioViewModel.Telefone) || (usuarioViewModel.Celular != null && usuarioViewModel.Celular == usuarioViewModel.Telefone2))
                {
                    return UnprocessableEntity(new
                    {
                        message = "Celular não pode ser igual aos telefones"
                    });
                }

                var tokenGlpi = User.FindFirst("sessionTokenGlpi")?.Value;
                if (tokenGlpi == null)
                {
                    return Unauthorized();
                }

                // The claim holds an entity name, not an id. If the claim is absent, any entity
                // with a non-null Nome fails the comparison below and yields 409.
                var entidadeUsuarioToken = User.FindFirst("entidade")?.Value;

                // Any exception from the entity lookup, including a transport failure, is reported
                // as "not found".
                try
                {
                    var entidadeService = new GenericCrudGlpiService<EntidadeGlpiResponse>();
                    var entidade = await entidadeService.BuscarPorId(usuarioViewModel.EntidadeId.Value, "Entity");

                    // Entities are matched by name, so two entities sharing a name would both
                    // pass.
                    if (entidade.Nome != entidadeUsuarioToken)
                    {
                        return Conflict(new { message = $"Entidade inválida. A entidade do usuário solicitado é diferente da sua." });
                    }
                    
                }
                catch (Exception)
                {
                    return NotFound(new { message = $"A entidade de id {usuarioViewModel.EntidadeId.Value} não foi encontrada!" });
                }

                // The profile and title are kept because their Descricao values are written into
                // the ticket description further down.
                PerfilGlpiResponse perfil;
                try
                {
                    var perfilService = new GenericCrudGlpiService<PerfilGlpiResponse>();
                    perfil = await perfilService.BuscarPorId(usuarioViewModel.PerfilId.Value, "profile");
                }
                catch (Exception)
                {
                    return NotFound(new { message = $"O perfil de id {usuarioViewModel.PerfilId.Value} não foi encontrado!" });
                }

                TituloUsuarioGlpiResponse titulo;
                try
                {
                    var tituloUsuarioService = new GenericCrudGlpiService<TituloUsuarioGlpiResponse>();
                    titulo = await tituloUsuarioService.BuscarPorId(usuarioViewModel.TituloUsuarioId.Value, "usertitle");
                }
                catch (Exception)
                {
                    return NotFound(new { message = $"O titulo de id {usuarioViewModel.TituloUsuarioId.Value} não foi encontrado!" });
                }

                try
                {
                   var usuariosService = new GenericCrudGlpiService<UsuarioGlpiResponse>();
                   // The whole user list is fetched, and the login is compared with ==, which is
                   // an exact, case-sensitive match.
                   var usuarios = await usuariosService.Listar("user");

                    if (usuarios.FirstOrDefault(x => x.Logon == usuarioViewModel.Logon) != null)
                    {
                        return Conflict(new { message = "Usuário com login '" + usuarioViewModel.Logon + "' já existe!" });
                    }
                }
                catch (Exception)
                {
                    return NotFound(new { message = "Não foi possivel verificar se o usuário já existe." });
                }
                

                // DateTime.Now gives the server's local time, formatted with the current culture.
                var observatiosSolicitarUserRequest = $"Solicitação de cadastro feita pelo {User.FindFirst("nomeUsuario")?.Value}, no dia {DateTime.Now}, na entidade {User.FindFirst("entidade")?.Value}.";

                // Both passwords are passed as given; this method does not check that they are
                // equal.
                var solicitarUserGlpiRequest = new SolicitarCadUsuarioGlpiRequest(observatiosSolicitarUserRequest, usuarioViewModel.Logon, 
                                            usuarioViewModel.Senha, usuarioViewModel.Senha2, usuarioViewModel.PrimeiroNome, 
                                            usuarioViewModel.Sobrenome, usuarioViewModel.Telefone, usuarioViewModel.Telefone2, usuarioViewModel.Celular, 
                                            usuarioViewModel.TituloUsuarioId.Value, usuarioViewModel.PerfilId.Value, usuarioViewModel.EntidadeId.Value);

                var usuarioRetorno = await _solicitarCadUsuarioGlpiService.CadastrarUsuarioSolicitado(solicitarUserGlpiRequest, usuarioViewModel.Email, tokenGlpi);

                // A null result from CadastrarUsuarioSolicitado is the only failure signal checked
                // here. Nothing after this point runs without a created user id.
                if (usuarioRetorno == null)
                {
                    return BadRequest(new { message = "Ocorreu um erro ao cadastrar o usuario no GLPI" });
                }

                TipoOrigemChamadoGlpiResponse tipoOrigemChamado = null;

                // This lookup runs after the user already exists in GLPI, so a 404 here leaves an
                // inactive user with no ticket.
                try
                {
                    tipoOrigemChamado = await _tipoOrigemChamadoGlpiService.BuscarCorrespondenteApi(tokenGlpi);
                }
                catch (Exception)
                {
                    return NotFound(new { message = $"Tipo origem 'Portal de Clientes' não foi encontrado" });
                }

                // The "jti" claim is parsed as the caller's GLPI user id and becomes the ticket's
                // requester. If it is missing or not numeric, int.Parse throws and the outer catch
                // returns 400.
                var jti = int.Parse(User.FindFirst("jti")?.Value);

                // AtivarDeletarUsuario searches ticket titles for "(id - N)". With Id 57 the title
                // holds "(id - 57)", and the closing parenthesis keeps it from matching a search
                // for 5 or 157.
                var tituloProblema = $"Solicitação de cadastro de usuário(id - {usuarioRetorno.Id}) pendente";

                var descricaoProblema = "O usuário " + User.FindFirst("nomeUsuario")?.Value + " da entidade " + entidadeUsuarioToken + 
                                        ", solicitou o cadastro de um novo usuário com os seguintes dados - nome: " + usuarioViewModel.PrimeiroNome + 
                                        "; sobrenome: " + usuarioViewModel.Sobrenome + "; Perfil: " + perfil.Descricao + "; Titulo: " + titulo.Descricao + ";Telefone: " + 
                                        usuarioViewModel.Telefone + "; Telefone 2: " + usuarioViewModel.Telefone2 + 
                                        "; Celular: " + usuarioViewModel.Celular + ". Esse usuário já foi adicionado " + 
                                        $"no GLPI, possuindo o id {usuarioRetorno.Id}, porém está inativo e necessita do complemento dos dados.";

                // The second argument is the fixed value 2, in the position where
                // ChamadoController passes the request's TipoId.
                var chamadoGlpiRequest = new ChamadoGlpiRequest(
                    tituloProblema, 
                    2,
                    tipoOrigemChamado.Id, 
                    jti,
                    descricaoProblema
                );

                var chamadoGlpiResponse =  await _chamadoGlpiService.CadastrarChamado(chamadoGlpiRequest, tokenGlpi);

                // Both ids are returned so the client can follow up on either the user or the
                // ticket.
                return Ok(new { 
                            message = "Usuário cadastrado com sucesso",
                            userGlpiId = usuarioRetorno.Id,
                            glpiChamadoId = chamadoGlpiResponse.Id
                        }); 
            }
            catch (Exception e)
            {
                // Exceptions not caught by the inner blocks end here, including .Value on a null
                // id outside them and a failed ticket creation.
                return BadRequest
                (
                    new
                    {
                        message = e.Message
                    }
                );
            }
        }

        /// <summary>
        /// Lists the inactive users of the entity named in the caller's "entidade" claim. A null
        /// list from the service becomes 400, and GerarListaRetornoUsarios shapes the response
        /// body.
        /// </summary>
        [Authorize(Roles = "Cliente-Adm, Agility-Adm")]
        [HttpGet("UsuariosInativos")]
        public async Task<IActionResult> ListarUsuariosInativos()
        {
            try
            {
                var tokenGlpi = User.FindFirst("sessionTokenGlpi")?.Value;
                if (tokenGlpi == null)
                {
                    return Unauthorized();
                }

                var entidade = User.FindFirst("entidade")?.Value;

                var usuariosInativos = await _solicitarCadUsuarioGlpiService.ListarUsuariosInativos(entidade, tokenGlpi);

                if (usuariosInativos == null)
                {
                    return BadRequest(new { message = "Ocorreu um erro ao listar as solicitações de cadastro de usuário do GLPI" });
                }

                var objRetorno = _usuarioGlpiService.GerarListaRetornoUsarios(usuariosInativos);

                return Ok
                (
                    objRetorno
                );
                    
            }
            catch (Exception e)
            {
                return BadRequest
                (
                    new
                    {
                        message = e.Message
                    }
                );
            }
        }

        /// <summary>
        /// Answers a registration request for userId. When ativar is true the user is activated;
        /// when false it is flagged deleted. The matching request ticket, if one is found, then
        /// gets its status changed.
        /// </summary>
        [Authorize(Roles = "Agility-Adm")]
        [HttpPut("{userId}/Resposta/{ativar}")]
        public async Task<IActionResult> AtivarDeletarUsuario([FromRoute] int userId, [FromRoute] bool ativar)
        {
            try
            {
                var tokenGlpi = User.FindFirst("sessionTokenGlpi")?.Value;
                if (tokenGlpi == null)
                {
                    return Unauthorized();
                }

                UsuarioGlpiResponse usuario = null;

                try
                {
                    var usuariosService = new GenericCrudGlpiService<UsuarioGlpiResponse>();
                    usuario = await usuariosService.BuscarPorId(userId, "user");
                }
                catch
                {
                    // The bare catch maps every lookup exception, not only a missing record, to
                    // 404.
                    return NotFound(new { message = $"Usuário com id '{userId}' não foi encontrado" });
                }

                // A null Descricao gives null, which is not true, so users without a description
                // are rejected along with those whose text lacks "Solicitação".
                if (usuario.Descricao?.Contains("Solicitação") != true)
                {
                    return NotFound(new { message = $"Usuário com id '{userId}' não possui uma solicitação de cadastro" });
                }

                // The defaults encode a rejection (inactive and deleted), and acceptance flips
                // both flags.
                int is_active = 0;
                int is_deleted = 1;

                if (ativar)
                {
                    is_active = 1;
                    is_deleted = 0;
                }

                var ativarUsuarioRequest = new RespostaSolicitacaoUsuarioRequest(is_active, is_deleted);

                var ativouDeletouUsuario = await _solicitarCadUsuarioGlpiService.AtivarDeletarUsuario(ativarUsuarioRequest, userId, tokenGlpi);

                // A false result returns this message for both acceptance and rejection.
                if (!ativouDeletouUsuario)
                {
                    return BadRequest(new { message = "Ocorreu um erro ao ativar o usuario no GLPI" });
                }
                
                ChamadoGlpiResponse chamadoRetorno = null;
                try
                {
                    var glpiChamadoService = new GenericCrudGlpiService<ChamadoGlpiResponse>();
                    var glpiChamados = await glpiChamadoService.Listar("ticket");

                    // The first ticket whose title contains "(id - userId)" is taken. A ticket
                    // with a null Titulo throws here, and the catch reports that as 404, even
                    // though the user was already updated.
                    chamadoRetorno = glpiChamados.FirstOrDefault(x => x.Titulo.Contains($"(id - {userId})"));
                }
                catch
                {
                    return NotFound(new { message = $"Usuário com id '{userId}' não foi encontrado" });
                }

                // With no matching ticket the request still succeeds; only the user's flags
                // change.
                if (chamadoRetorno != null)
                {
                    // Status code 6 is passed as given, and the result of AlterarStatusChamado is
                    // not inspected.
                    var mudarStatusChamadoRequest = new AlterarStatusChamadoGlpiRequest(chamadoRetorno.Id, 6);
                    await _chamadoGlpiService.AlterarStatusChamado(mudarStatusChamadoRequest, tokenGlpi);
                }

                return Ok(new 
                {
                    message = "Solicitação respondida com sucesso.",
                    id = userId
                });
            }
            catch (Exception e)
            {
                return BadRequest
                (
                    new
                    {
                        message = e.Message
                    }
                );
            }
        }
    }
}
