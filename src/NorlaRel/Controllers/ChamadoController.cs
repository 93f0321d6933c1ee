/*
 * Opens, reopens and lists GLPI tickets on behalf of authenticated callers. Each action takes the
 * GLPI session token from the "sessionTokenGlpi" claim, answers 401 without it, and passes it to
 * every service call. The "jti" claim is parsed as the caller's GLPI user id where one is needed.
 * Callers with the two read-only profile names see only tickets they requested. Failed lookups
 * become 404, and any other exception becomes 400 carrying the exception message.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Domain.DefaultsValues;
using Domain.Requests.Glpi;
using Domain.Responses.Glpi;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Service.ApiServices.Glpi;
using Service.ViewModels;

namespace NorlaRel.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class ChamadoController : ControllerBase
    {
        /// <summary>
        /// The services are created per controller instance, with no shared state between requests.
        /// </summary>
        private readonly ChamadoGlpiService _chamadoGlpiService;
        private readonly AcompanhamentoChamadoGlpiService _acompanhamentoChamadoGlpiService;
        private readonly TipoOrigemChamadoGlpiService _tipoOrigemChamadoGlpiService;

        public ChamadoController()
        {
            _chamadoGlpiService = new ChamadoGlpiService();
            _acompanhamentoChamadoGlpiService = new AcompanhamentoChamadoGlpiService();
            _tipoOrigemChamadoGlpiService = new TipoOrigemChamadoGlpiService();
        }

        /// <summary>
        /// Confirms that the requesting user exists and resolves the ticket source type, then
        /// creates the ticket with the caller-supplied type id. The fetched user is discarded
        /// because only its existence matters. A null UsuarioRequerenteId throws on .Value inside
        /// the inner try, then again while building the message in its catch, so the outer catch
        /// answers 400.
        /// </summary>
        [Authorize()]
        [HttpPost]
        public async Task<IActionResult> AbrirChamado(ChamadoViewModel chamadoViewModel)
        {
            try
            {
                string tokenGlpi = User.FindFirst("sessionTokenGlpi")?.Value;
                if (tokenGlpi == null)
                {
                    return Unauthorized();
                }

                try
                {
                    var usuarioService = new GenericCrudGlpiService<UsuarioGlpiResponse>();
                    await usuarioService.BuscarPorId(chamadoViewModel.UsuarioRequerenteId.Value, "user");
                }
                catch (Exception)
                {
                    return NotFound(new { message = $"O usuario de id {chamadoViewModel.UsuarioRequerenteId.Value} não foi encontrado!" });
                }

                TipoOrigemChamadoGlpiResponse tipoOrigemChamado = null;

                try
                {
                    // The lookup takes only the token; the 404 message names the source it is
                    // expected to find.
                    tipoOrigemChamado = await _tipoOrigemChamadoGlpiService.BuscarCorrespondenteApi(tokenGlpi);
                }
                catch (Exception)
                {
                    return NotFound(new { message = $"Tipo origem 'Portal de Clientes' não foi encontrado" });
                }

                var chamadoGlpiRequest = new ChamadoGlpiRequest(
                    chamadoViewModel.Titulo, 
                    chamadoViewModel.TipoId.Value, 
                    tipoOrigemChamado.Id, 
                    chamadoViewModel.UsuarioRequerenteId.Value, 
                    chamadoViewModel.Descricao
                );

                var chamadoGlpiResponse =  await _chamadoGlpiService.CadastrarChamado(chamadoGlpiRequest, tokenGlpi);

                return Ok(new { message = "Chamado cadastrado com sucesso", 
                    glpiId = chamadoGlpiResponse.Id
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

        /// <summary>
        /// Reopens a ticket only when its status maps to "Solucionado". It records a follow-up
        /// authored by the caller's "jti" id, then sets status 3. The follow-up is written first,
        /// so if the status change throws, the follow-up stays in GLPI and the caller gets 400.
        /// </summary>
        [Authorize()]
        [HttpPost("Reabrir")]
        public async Task<IActionResult> ReabrirChamado(ReabrirChamadoViewModel reabrirChamadoViewModel)
        {
            try
            {
                string tokenGlpi = User.FindFirst("sessionTokenGlpi")?.Value;
                if (tokenGlpi == null)
                {
                    return Unauthorized();
                }

                ChamadoGlpiResponse chamado = null;
                
                try
                {
                    chamado = await _chamadoGlpiService.BuscarChamadosSimplesPorId(reabrirChamadoViewModel.ChamadoId.Value, tokenGlpi);
                }
                catch (Exception)
                {
                    // When ChamadoId is null, .Value throws inside the try, so the result is 404
                    // and the nullable id prints as empty text in the message.
                    return NotFound(new { message = $"O chamado com id {reabrirChamadoViewModel.ChamadoId} não foi encontrado" });
                }
                
                // PegarValor translates GLPI's numeric status into a name, and the comparison is
                // an exact string match.
                string statusChamado = StatusChamadoGlpiDefaultValue.PegarValor(chamado.Status);

                if (statusChamado != "Solucionado")
                {
                    return BadRequest(new { message = "O chamado não possui o status necessario para a reabertura" });
                }

                // Unlike in AbrirChamado, this lookup has no 404 branch, so a failure here
                // surfaces as 400.
                var tipoOrigemChamado = await _tipoOrigemChamadoGlpiService.BuscarCorrespondenteApi(tokenGlpi);

                var acompanhamentoChamadoGlpiRequest = new AcompanhamentoChamadoGlpiRequest(
                    reabrirChamadoViewModel.Descricao, 
                    reabrirChamadoViewModel.ChamadoId.Value, 
                    int.Parse(User.FindFirst("jti")?.Value), 
                    tipoOrigemChamado.Id
                );

                var acompanhamentoChamadoGlpiResponse = await _acompanhamentoChamadoGlpiService.CadastrarAcompanhemento(acompanhamentoChamadoGlpiRequest, tokenGlpi);

                var alterarSttausChamadoGlpiRequest = new AlterarStatusChamadoGlpiRequest(
                    reabrirChamadoViewModel.ChamadoId.Value,
                    status: 3 
                );

                await _chamadoGlpiService.AlterarStatusChamado(alterarSttausChamadoGlpiRequest, tokenGlpi);

                return Ok(new { 
                        message = "Chamado atualizado com sucesso", 
                        glpiId = reabrirChamadoViewModel.ChamadoId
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
        
        /// <summary>
        /// Returns every ticket of the entity named in the caller's claim. Read-only profiles get
        /// only tickets whose requester id equals their "jti" id, and every other profile sees the
        /// whole entity list.
        /// </summary>
        [Authorize()]
        [HttpGet]
        public async Task<IActionResult> ListarChamados()
        {
            try
            {
                string tokenGlpi = User.FindFirst("sessionTokenGlpi")?.Value;
                if (tokenGlpi == null)
                {
                    return Unauthorized();
                }

                string entidadeUsuarioToken = User.FindFirst("entidade")?.Value;
                var chamados = await _chamadoGlpiService.ListarChamados(entidadeUsuarioToken, tokenGlpi);

                string perfilUsuario = User.FindFirst("perfilUsuario")?.Value;
                // Profiles are compared as exact strings, so any other value, including a missing
                // claim, skips the narrowing.
                if(perfilUsuario == "Cliente-Leitura" || perfilUsuario == "Agility-Leitura")
                {
                    var idUsuarioGlpi = int.Parse(User.FindFirst("jti")?.Value);
                    chamados = chamados.Where(x => x.UsuarioRequerente.Id == idUsuarioGlpi).ToList();
                }

                var objRetorno = _chamadoGlpiService.GerarListaRetornoChamado(chamados);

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
        /// Fetches the given user's tickets and keeps only those also listed for the caller's
        /// entity, so naming a user elsewhere exposes nothing outside it. For example, user tickets
        /// {4, 7, 9} against entity tickets {7, 9, 12} leave {7, 9}. Read-only profiles are then
        /// narrowed further to their own requests.
        /// </summary>
        [Authorize()]
        [HttpGet("Usuario/{usuarioId}")]
        public async Task<IActionResult> ListarChamadosPorUsuario([FromRoute] int usuarioId)
        {
            try
            {
                string tokenGlpi = User.FindFirst("sessionTokenGlpi")?.Value;
                if (tokenGlpi == null)
                {
                    return Unauthorized();
                }

                var chamados = await _chamadoGlpiService.ListarChamadosPorUsuario(usuarioId, tokenGlpi);

                string entidadeUsuarioToken = User.FindFirst("entidade")?.Value;
                var chamadosEntidade = await _chamadoGlpiService.ListarChamados(entidadeUsuarioToken, tokenGlpi);
                // A HashSet makes each membership test constant-time and collapses duplicate
                // entity ids.
                var idsChamadosEntidade = new System.Collections.Generic.HashSet<int>(chamadosEntidade.Select(x => x.Id));
                chamados = chamados.Where(x => idsChamadosEntidade.Contains(x.Id)).ToList();

                string perfilUsuario = User.FindFirst("perfilUsuario")?.Value;
                // This filter runs after the entity intersection, so a read-only caller asking
                // about another user gets only tickets that caller requested, which is usually
                // none.
                if(perfilUsuario == "Cliente-Leitura" || perfilUsuario == "Agility-Leitura")
                {
                    var idUsuarioGlpi = int.Parse(User.FindFirst("jti")?.Value);
                    chamados = chamados.Where(x => x.UsuarioRequerente.Id == idUsuarioGlpi).ToList();
                }

                var objRetorno = _chamadoGlpiService.GerarListaRetornoChamado(chamados);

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
    }
}
