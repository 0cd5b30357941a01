/*
 * Lists, creates and deletes saved map views through MapViewRecordBL. Listing and creating are
 * tied to the caller's Name claim, which the code treats as the user's email.
 */
using Allanor.WaveManager.Server.Services.BusinessLogicServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.MapView;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Security.Claims;

namespace Allanor.WaveManager.Server.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class MapViewController(MapViewRecordBL mapViewRecordBL) : ControllerBase
    {
        // Fields
        private readonly MapViewRecordBL _mapViewRecordBL = mapViewRecordBL;


        /// <summary>
        /// Known MapViewRecord Controller Endpoints 
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Authorize(Policy = "IsViewer")]
        public IEnumerable<MapViewDTO> GetAllUserMapViewDTO()
        {
            // The Name claim may be absent; in that case null goes to the business layer as the
            // user.
            String? userEmail = Convert.ToString(User.FindFirstValue(ClaimTypes.Name));
            return _mapViewRecordBL.GetAllUserMapViewDTOs(userEmail);
        }


        [HttpPost]
        [Authorize(Policy = "IsViewer")]
        public CreateOperationResponseDTO CreateMapView(MapViewDTO mapViewDTO)
        {
            String? userEmail = Convert.ToString(User.FindFirstValue(ClaimTypes.Name));
            return _mapViewRecordBL.CreateMapView(mapViewDTO, userEmail);
        }


        /// <summary>
        /// Deletion takes only the numeric id and needs the IsEditor policy; a non-integer segment
        /// fails binding, and [ApiController] answers 400 before this action runs.
        /// </summary>
        [HttpDelete("{id}")]
        [Authorize(Policy = "IsEditor")]
        public DeleteOperationResponseDTO DeleteMapView(int id)
        {
            return _mapViewRecordBL.DeleteMapView(id);
        }
    }
}
