/*
 * Serves account settings over HTTP under api/AccountSetting, and every endpoint requires the
 * IsAdministrator policy. Each action passes its work to the injected AccountSettingBL and returns
 * that result. The controller adds only a 404 for a missing item and the item id on update and
 * delete responses.
 */
using Allanor.WaveManager.Server.Services.BusinessLogicServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Settings;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Allanor.WaveManager.Server.Controllers;

[Route("api/[controller]")]
[ApiController]
public class AccountSettingController : ControllerBase
{
    private readonly AccountSettingBL _accountSettingBL;

    public AccountSettingController (AccountSettingBL accountSettingBL)
    {
        _accountSettingBL = accountSettingBL;
    }

    [HttpGet]
    [Authorize(Policy = "IsAdministrator")]
    public IEnumerable<AccountSettingDTO> GetAllAccountSettingDTOs() => _accountSettingBL.GetAllSettingDTOs();

    [HttpGet("{id}")]
    [Authorize(Policy = "IsAdministrator")]
    public IActionResult GetAccountSettingDTO (int id)
    {
        // The filter matches on Id alone, so a null result means no setting has that id and
        // becomes a 404.
        AccountSettingDTO? accountSettingDTO = _accountSettingBL.GetFilteredSettingDTO (ac => ac.Id == id);
        return accountSettingDTO == null ? NotFound() : Ok(accountSettingDTO);
    }

    [HttpGet("current")]
    [Authorize(Policy = "IsAdministrator")]
    public AccountSettingDTO? GetCurrentAccountSettingDTO () => _accountSettingBL.GetCurrentSettingDTO();

    [HttpPost]
    [Authorize(Policy = "IsAdministrator")]
    public CreateOperationResponseDTO CreateAccountSetting (AccountSettingDTO accountSettingDTO) => _accountSettingBL.CreateSetting (accountSettingDTO);

    [HttpPut]
    [Authorize(Policy = "IsAdministrator")]
    public UpdateOperationResponseDTO UpdateAccountSetting (AccountSettingDTO accountSettingDTO)
    {
        UpdateOperationResponseDTO updateOperationResponseDTO = _accountSettingBL.UpdateSetting (accountSettingDTO);
        // The id is copied from the submitted DTO after the update, which replaces any ItemId the
        // business layer set.
        updateOperationResponseDTO.ItemId = accountSettingDTO.Id.ToString();
        return updateOperationResponseDTO;
    }

    /// <summary>
    /// The literal "reset" segment outranks the {id} template in routing, so DELETE
    /// api/AccountSetting/reset reaches this action.
    /// </summary>
    [HttpDelete ("reset")]
    [Authorize(Policy = "IsAdministrator")]
    public ResetOperationResponseDTO ResetAccountSettings() => _accountSettingBL.ResetSettings();

    [HttpDelete]
    [Authorize(Policy = "IsAdministrator")]
    public DeleteMultipleOperationResponseDTO DeleteAllAccountSettings() => _accountSettingBL.DeleteAllSettings();

    [HttpDelete ("{id}")]
    [Authorize(Policy = "IsAdministrator")]
    public DeleteOperationResponseDTO DeleteAccountSetting (int id)
    {
        DeleteOperationResponseDTO deleteOperationResponseDTO = _accountSettingBL.DeleteFilteredSetting (accountSetting => accountSetting.Id == id);
        // The route id is echoed into the response whether or not a match was deleted, so DELETE
        // api/AccountSetting/7 yields ItemId "7".
        deleteOperationResponseDTO.ItemId = id.ToString();
        return deleteOperationResponseDTO;
    }
}
