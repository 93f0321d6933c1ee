/*
 * Exposes an HTTP API to create, edit, list and read users kept by a remote service. Each action
 * first reads the caller's "sessionTokenGlpi" claim and returns 401 when it is missing. It then
 * calls the three services built in the constructor, or a fresh GenericCrudGlpiService, to look
 * up, list or change records. Create and edit check the records they refer to before writing and
 * answer 404, 409 or 422 on a failed check. Each action wraps its work in a try whose catch turns
 * any other exception into a 400 carrying the exception message.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Domain.Responses.Glpi;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Service.ApiServices.Glpi;
using Service.ViewModels;

namespace NorlaRel.Controllers
{
    [Route("api/[controller]")]
    [Produces("application/json")]
    [ApiController]
    public class UsuarioController : ControllerBase
    {
        #region "variaveis"
        /// <summary>
        /// The three services are built with new in the constructor rather than injected, so a
        /// different implementation can only be used by changing that constructor.
        /// </summary>
        private readonly UsuarioGlpiService _usuarioGlpiService;
        private readonly EmailGlpiService _emailUsuarioGlpiService;
        private readonly EntidadeGlpiService _entidadeGlpiService;
        #endregion

        public UsuarioController()
        {
            _usuarioGlpiService = new UsuarioGlpiService();
            _emailUsuarioGlpiService = new EmailGlpiService();
            _entidadeGlpiService = new EntidadeGlpiService();
        }

        /// <summary>
        /// Api responsável por cadastrar um novo usuário.
        /// </summary> 
        /// <remarks>
        /// O parametro **perfilId** e **entidadeId** devem ser obtidos nas seguintes rotas:
        /// 
        ///     POST EntidadeUsuario/ListarEntidades
        ///     POST PerfilUsuario/ListarPerfis
        ///     POST TituloUsuario/ListarTitulos
        ///  
        /// Roles Autorizadas: Cliente-Adm, Agility-Adm, Admin
        /// </remarks>
        [Authorize(Roles = "Cliente-Adm, Agility-Adm, Admin")]
        [HttpPost("CadastrarUsuario")]
        public async Task<IActionResult> CadastrarUsuario(UsuarioViewModel usuarioViewModel)
        {
            // The phone check runs before any remote call. A null Celular always passes, and
            // Telefone equal to Telefone2 is not rejected, so Celular "9", Telefone "9" gives 422
            // but Telefone "8", Telefone2 "8" passes.
            try
            {
                //Valida se os telefones não têm igual ao celular
                if ((usuarioViewModel.Celular != null && usuarioViewModel.Celular == usuarioViewModel.Telefone) ||
                    (usuarioViewModel.Celular != null && usuarioViewModel.Celular == usuarioViewModel.Telefone2))
                    return UnprocessableEntity(new { message = "Celular não pode ser igual aos telefones" });

                // The token is handed only to the final create call; the existence checks below
                // build GenericCrudGlpiService without it.
                string tokenGlpi = User.FindFirst("sessionTokenGlpi")?.Value;
                if (tokenGlpi == null) return Unauthorized();

                //Verificando se campos de Entidade, Perfil e Titulo existem
                try { await new GenericCrudGlpiService<EntidadeGlpiResponse>().BuscarPorId((int)usuarioViewModel.EntidadeId, "Entity"); }
                catch (Exception) { return NotFound(new { message = $"A entidade de id {usuarioViewModel.EntidadeId} não foi encontrada!" }); }

                // Each lookup catches every exception, so a network failure is also answered as a
                // 404 naming the id. The checks run in the order entity, profile, title, which
                // decides the message when several ids are bad.
                try { await new GenericCrudGlpiService<PerfilGlpiResponse>().BuscarPorId((int)usuarioViewModel.PerfilId, "profile"); }
                catch (Exception) { return NotFound(new { message = $"O perfil de id {usuarioViewModel.PerfilId} não foi encontrado!" }); }

                // The title is checked by the same pattern under "usertitle" and later passed as
                // the title id of the new user.
                try { await new GenericCrudGlpiService<TituloUsuarioGlpiResponse>().BuscarPorId((int)usuarioViewModel.TituloUsuarioId, "usertitle"); }
                catch (Exception) { return NotFound(new { message = $"O titulo de id {usuarioViewModel.TituloUsuarioId} não foi encontrado!" }); }

                //Verificando se usuario já existe
                try
                {
                    // Duplicate detection loads the whole user list and compares Logon with ==, an
                    // ordinal, case-sensitive match, so "Ana" and "ana" are not seen as the same
                    // login.
                    var listaUsuariosGlpi = await new GenericCrudGlpiService<UsuarioGlpiResponse>().Listar("user");
                    // A match stops creation with 409. A failure to list at all is reported as 404
                    // instead of letting the create go ahead.
                    if (listaUsuariosGlpi.FirstOrDefault(x => x.Logon == usuarioViewModel.Logon) != null){
                        return Conflict(new { message = "Usuário com login '" + usuarioViewModel.Logon + "' já existe!" });
                    }
                }
                catch (Exception) { return NotFound(new { message = "Não foi possivel verificar se o usuário já existe." }); }


                // Senha and Senha2 are forwarded as given; this action does not compare them.
                var usuarioGlpiRequest = new
                    Domain.Requests.Glpi.UsuarioGlpiRequest(usuarioViewModel.Logon, usuarioViewModel.Senha,
                                                                           usuarioViewModel.Senha2, usuarioViewModel.PrimeiroNome, usuarioViewModel.Sobrenome,
                                                                           usuarioViewModel.Telefone, usuarioViewModel.Telefone2, usuarioViewModel.Celular,
                                                                           (int)usuarioViewModel.TituloUsuarioId, (int)usuarioViewModel.PerfilId, (int)usuarioViewModel.EntidadeId);
                // Email travels beside the request object, not inside it, and the Id of the
                // returned user is what the caller receives as usuarioId.
                var usuario = await _usuarioGlpiService.CadastrarUsuario(usuarioGlpiRequest, usuarioViewModel.Email, tokenGlpi);
                return Ok(new { message = "Usuário cadastrado com sucesso", usuarioId = usuario.Id });
            }
            catch (Exception ex)
            {
                // Errors from building the request or from the create call itself end here as a
                // 400 with the exception text.
                return BadRequest(new { message = ex.Message });
            }
        }

        /// <summary>
        /// Api responsável por editar os dados de um usuário.
        /// </summary> 
        /// <remarks>
        /// Para atualizar os campos que deseja, passe como parametro o campo que deseja atualizar e o idUsuario obtido na **Rota TituloUsuario/ListarTitulos**
        /// </remarks>
        [Authorize(Roles = "Cliente-Adm, Agility-Adm, Admin")]
        [HttpPut("EditarUsuario")]
        public async Task<IActionResult> EditarUsuarios(EditarUsuarioViewModel editarUsuarioViewModel)
        {
            // Phones are updated on every call; the email is updated only when both IdEmail and
            // Email are supplied.
            try
            {
                string tokenGlpi = User.FindFirst("sessionTokenGlpi")?.Value;
                if (tokenGlpi == null) return Unauthorized();

                //Verificando se usuario existe
                UsuarioGlpiResponse usuarioEncontrado;
                // The found user is kept because its Id is compared with the email's owner below.
                // When IdUsuario is null, the cast throws inside this catch, so the caller gets a
                // 404 with an empty id and never reaches .Value below.
                try { usuarioEncontrado = await new GenericCrudGlpiService<UsuarioGlpiResponse>().BuscarPorId((int)editarUsuarioViewModel.IdUsuario, "user"); }
                catch (Exception) { return NotFound(new { message = $"Usuário com id '{editarUsuarioViewModel.IdUsuario}' não foi encontrado" }); }

                // Unlike creation, no check here compares Celular with the two phone numbers.
                var editarUsuarioRequest = new Domain.Requests.Glpi.EditarUsuarioGlpiRequest(editarUsuarioViewModel.IdUsuario.Value
                                                                                            , editarUsuarioViewModel.Telefone1
                                                                                            , editarUsuarioViewModel.Telefone2
                                                                                            , editarUsuarioViewModel.Celular);

                //Verificando se email existe
                EmailGlpiResponse emailUsuarioGlpi = null;
                // Holds the outcome of whichever edit call runs; false becomes a 400 below.
                bool retorno = false;
                // The two email fields must come together: sending only one gives 422, and sending
                // neither skips email handling entirely.
                if ((editarUsuarioViewModel.IdEmail != null) || (editarUsuarioViewModel.Email != null))
                {
                    if ((editarUsuarioViewModel.IdEmail == null) || (editarUsuarioViewModel.Email == null))
                        return UnprocessableEntity(new { message = $"O idEmail e o email precisar ser passados" });


                    // Email lookup goes through the email service with the caller's token, unlike
                    // the user lookup above.
                    try { emailUsuarioGlpi = await _emailUsuarioGlpiService.BuscarPorId((int)editarUsuarioViewModel.IdEmail, tokenGlpi); }
                    catch (Exception) { return NotFound(new { message = $"O email com id '{editarUsuarioViewModel.IdEmail}' não foi encontrado" }); }

                    // An email that belongs to a different user is answered with 404, so only an
                    // address tied to the edited user is changed here.
                    if (emailUsuarioGlpi.UsuarioId != usuarioEncontrado.Id)
                        return NotFound(new { message = $" O email com id '{editarUsuarioViewModel.IdEmail}' não está vinculado com o usuário de id '{editarUsuarioViewModel.IdUsuario}'" });


                    var editarEmailUsuarioRequest = new Domain.Requests.Glpi.EditarEmailGlpiRequest((int)editarUsuarioViewModel.IdEmail, editarUsuarioViewModel.Email);
                    // User fields and email are changed through one call that returns a single
                    // success flag.
                    retorno = await _usuarioGlpiService.EditarUsuarioComEmail(editarUsuarioRequest, editarEmailUsuarioRequest, tokenGlpi);
                }
                else
                {
                    retorno = await _usuarioGlpiService.EditarUsuario(editarUsuarioRequest, tokenGlpi);
                }
                // The service reports failure as false rather than by throwing, so this branch
                // turns it into a 400.
                if (!retorno)
                {
                    return BadRequest(new { message = "Ocorreu um erro ao editar o usuario no GLPI" });
                }
                // The response echoes the requested id, which the lookup above confirmed exists.
                return Ok(new { message = "Usuário Editado com sucesso", usuarioId = editarUsuarioViewModel.IdUsuario });
            }
            catch (Exception ex)
            {
                return BadRequest(new { message = ex.Message });
            }
        }

        /// <summary>
        /// Api responsável por listar todos os usuários cadastrados no sistema.
        /// </summary>
        /// <remarks>        
        ///  Roles Autorizadas: Usuários Autarquia, Cliente e Agility
        /// </remarks>
        [Authorize]
        [HttpGet]
        public async Task<IActionResult> ListarUsuarios()
        {
            // Lists users visible to the caller, reshaped by the service before returning.
            try
            {
                string tokenGlpi = User.FindFirst("sessionTokenGlpi")?.Value;
                if (tokenGlpi == null) return Unauthorized();

                // The list is scoped by the caller's "entidade" claim, which is passed on even
                // when null.
                string entidade = User.FindFirst("entidade")?.Value;
                var listaUsuariosGlpi = await _usuarioGlpiService.ListarUsuarios(entidade, tokenGlpi);

                // The raw list is turned into the response shape by the service, not by this
                // controller.
                var retorno = _usuarioGlpiService.GerarListaRetornoUsarios(listaUsuariosGlpi);

                return Ok(retorno);
            }
            catch (Exception ex)
            {
                return BadRequest(new { message = ex.Message });
            }
        }

        /// <summary>
        /// Api responsável por listar um usuário pelo id.
        /// </summary>
        /// <remarks>        
        ///  Roles Autorizadas: Usuários Autarquia, Cliente e Agility
        /// </remarks>
        [Authorize]
        [HttpGet("{usuarioId}")]
        public async Task<IActionResult> BuscarPorId([FromRoute]int usuarioId)
        {
            // Returns one user's details plus the names of its entity, profile and title.
            try
            {
                string tokenGlpi = User.FindFirst("sessionTokenGlpi")?.Value;
                if (tokenGlpi == null) return Unauthorized();

                // The id looked up comes from the "jti" claim. A missing claim makes Int32.Parse
                // throw ArgumentNullException and a non-numeric one a FormatException, and both
                // end as a 400.
                int id = Int32.Parse(User.FindFirst("jti")?.Value);
                var retornoGlpi = await _usuarioGlpiService.BuscarPorId(id, tokenGlpi);
                // IdEmail holds the Id and Email of the first address marked Padrao, or null when
                // none is. The entity, profile and title names are null when those objects are
                // absent.
                var retorno = new
                {
                    retornoGlpi.Id,
                    retornoGlpi.Logon,
                    retornoGlpi.PrimeiroNome,
                    retornoGlpi.Sobrenome,
                    retornoGlpi.Ativo,
                    retornoGlpi.Telefone,
                    retornoGlpi.Telefone2,
                    retornoGlpi.Celular,
                    retornoGlpi.Descricao,
                    IdEmail = retornoGlpi.Emails.Where(x => x.Padrao == true).Select(b => new { b.Id, b.Email }).FirstOrDefault(),
                    NomeEntidade = retornoGlpi.Entidade?.Nome,
                    NomePerfil = retornoGlpi.Perfil?.Descricao,
                    NomeTitulo = retornoGlpi.TituloUsuario?.Descricao
                };

                return Ok(retorno);
            }
            catch (Exception ex)
            {
                return BadRequest(new { message = ex.Message });
            }
        }


        /// <summary>
        /// Api responsável por listar as informações necessárias para cadastrar um usuário.
        /// </summary>
        /// <remarks>        
        ///  Roles Autorizadas: Cliente-Adm, Agility-Adm, Admin
        /// </remarks>
        [Authorize(Roles = "Cliente-Adm, Agility-Adm, Admin")]
        [HttpGet("ListaInfosCadastro")]
        public async Task<IActionResult> ListarInfosParaCadastro()
        {
            // Builds the option lists a caller may use when creating a user, narrowed by the
            // caller's own profile.
            try
            {
                string tokenGlpi = User.FindFirst("sessionTokenGlpi")?.Value;
                if (tokenGlpi == null) return Unauthorized();

                // The "perfilUsuario" claim picks the filter. Cliente-Adm gets only its own entity
                // and the two Cliente-Leitura profiles. Agility-Adm gets every entity and every
                // profile except Agility-Adm and Admin. Any other value, Admin included, gets
                // everything.
                string perfilGlpi = User.FindFirst("perfilUsuario")?.Value;
                string entidadeGlpi = User.FindFirst("entidade")?.Value;

                // Entity listing takes no token.
                var entidades = await _entidadeGlpiService.ListarEntidades();

                // The match on Nome is exact. A Cliente-Adm without an "entidade" claim gets an
                // empty list unless some entity has a null name.
                if (perfilGlpi == "Cliente-Adm")
                    entidades = entidades.Where(x => x.Nome == entidadeGlpi).ToList();

                var perfisGenericos = new GenericCrudGlpiService<PerfilGlpiResponse>();
                var perfis = await perfisGenericos.Listar("profile");
                if (perfilGlpi == "Agility-Adm")
                {
                    perfis = perfis.Where(x => x.Descricao != "Agility-Adm" && x.Descricao != "Admin")
                                                .ToList();
                }
                else if (perfilGlpi == "Cliente-Adm")
                {
                    perfis = perfis.Where(x => x.Descricao == "Cliente-Leitura" || x.Descricao == "Cliente-Leitura-All")
                                                .ToList();
                }

                var titulosGenericos = new GenericCrudGlpiService<TituloUsuarioGlpiResponse>();
                var titulos = await titulosGenericos.Listar("usertitle");

                // PerfisCriarUsuario also drops "Admin" for every caller, Admin included. The key
                // named Perfis holds the titles listed from "usertitle".
                var retorno = new
                {
                    Entidades = entidades.Select(a => new
                    {
                        a.Id,
                        a.Nome
                    }),
                    PerfisCriarUsuario = perfis.Where(x => x.Descricao != "Admin")
                                                              .Select(b => new
                                                              {
                                                                  b.Id,
                                                                  b.Descricao
                                                              }),
                    Perfis = titulos.Select(c => new
                    {
                        c.Id,
                        c.Descricao
                    })
                };

                // The projections are deferred LINQ queries, so they are enumerated while the
                // response is serialized.
                return Ok(retorno);
            }
            catch (Exception ex)
            {
                return BadRequest(new { message = ex.Message });
            }
        }
    }

}
