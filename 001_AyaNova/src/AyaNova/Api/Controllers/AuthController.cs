using AyaNova.Biz;
using AyaNova.Core;
using License = AyaNova.Core.License;//the static licence class, not the License entity in AyaNova.Models
using AyaNova.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System.Security.Claims;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Microsoft.Extensions.Logging;
using Jose;
using AyaNova.Util;
using Asp.Versioning;
using TwoFactorAuthNet;
using QRCoder;
using AyaNova.Api.ControllerHelpers;

namespace AyaNova.Api.Controllers
{
    //auth (previously named signin/signout) is a special case in that it does NOT have a security header so as to obviously work
    //the other methods are protected in the AuthenticationMiddleware

    /// <summary>
    /// AuthController
    /// </summary>
    [ApiController]
    [ApiVersion("8.0")]
    [Route("api/v{version:apiVersion}/auth")]
    [Produces("application/json")]
    [Authorize]
    public class AuthController : ControllerBase
    {
        private readonly AyContext ct;
        private readonly ILogger<AuthController> log;
        private readonly IConfiguration _configuration;
        private readonly AyaNova.Api.ControllerHelpers.ApiServerState serverState;
        private const int JWT_LIFETIME_DAYS = 5;

        public AuthController(AyContext context, ILogger<AuthController> logger, IConfiguration configuration, AyaNova.Api.ControllerHelpers.ApiServerState apiServerState)
        {
            //User auth will need this
            ct = context;
            log = logger;
            _configuration = configuration;
            serverState = apiServerState;
        }

        /// <summary>
        /// Both fields are required by model validation. Blank values are still handled inside
        /// PostCreds.
        /// </summary>
        public class CredentialsParam
        {
            [Required]
            public string Login { get; set; }
            [Required]
            public string Password { get; set; }
        }

        // POST: /auth
        /// <summary>
        /// Authentication method for login and token retrieval
        /// </summary>
        /// <param name="creds">User login and password submit as plain text</param>
        /// <returns>Token and authentication header</returns>
        /// <response code="401">Authentication fail. Not recommended to divulge that a user name exists</response>   
        [HttpPost]
        [AllowAnonymous]
        public async Task<IActionResult> PostCreds([FromBody] CredentialsParam creds)
        {
            // Status 451 is returned before any credentials are checked, so nobody can sign in
            // until license consent is given.
            if (License.LicenseConsentRequired)
            {
                await Task.Delay(3000);
                return StatusCode(451, new ApiErrorResponse(ApiErrorCode.AUTHENTICATION_FAILED, "generalerror", "License agreement consent required"));
            }

            if (string.IsNullOrWhiteSpace(creds.Login) || string.IsNullOrWhiteSpace(creds.Password))
            {
                await Task.Delay(3000);
                return StatusCode(401, new ApiErrorResponse(ApiErrorCode.AUTHENTICATION_FAILED));
            }


            // Only active users with AllowLogin set are considered. Inactive users fall through to
            // the generic 401 and cannot be told apart from a wrong password.
            var userlist = await ct.User.Where
            (z =>
            z.Login == creds.Login
            && z.Active == true
            && z.AllowLogin == true
            ).ToListAsync();

            foreach (User u in userlist)
            {
                var hashedText = Hasher.hash(u.Salt, creds.Password);
                // Logins are not assumed unique, so every active, login-allowed user with this
                // login is tried in turn. The first one whose salted hash matches the password
                // wins.
                if (hashedText == u.Password)
                {
                    if (u.TwoFactorEnabled)
                    {
                        // The one-time token has '=' and '+' stripped out. It is the only value
                        // linking this password step to the later PIN step at tfa-authenticate,
                        // and that step must find exactly one row by it.
                        u.TempToken = Hasher.GenerateSalt().Replace("=", "").Replace("+", "");
                        // Save the token before replying, because the PIN request arrives
                        // separately and looks the user up by this token alone.
                        await ct.SaveChangesAsync();

                        // FirstAsync throws if the user has no UserOptions row, so two-factor
                        // users need one to get their translated prompts.
                        var userOptions = await ct.UserOptions.AsNoTracking().FirstAsync(z => z.UserId == u.Id);
                        var lstTranKeys = new List<string>() {
                            "AuthTwoFactor",
                            "AuthEnterPin",
                            "AuthVerifyCode",
                            "Cancel",
                            "AuthPinInvalid"
                        };
                        var translations = await TranslationBiz.GetSubsetStaticAsync(lstTranKeys, userOptions.TranslationId);

                        // No login token or download key is issued yet. The client only gets
                        // prompt texts and the temporary token to send back with the PIN.
                        return Ok(ApiOkResponse.Response(new
                        {
                            TotpInstructions = translations["AuthTwoFactor"],
                            TotpPrompt = translations["AuthEnterPin"],
                            TotpButton = translations["AuthVerifyCode"],
                            TotpInvalid = translations["AuthPinInvalid"],
                            Cancel = translations["Cancel"],
                            TwoFactorEnabled = true,
                            u.TempToken
                        }));
                    }

                    return await ReturnUserCredsOnSuccessfulAuthentication(u);
                }
            }

            // Every failure path waits the same 3 seconds, so each wrong guess costs the caller
            // time. Both an unknown login and a wrong password end here.
            await Task.Delay(3000);
            return StatusCode(401, new ApiErrorResponse(ApiErrorCode.AUTHENTICATION_FAILED));
        }

        /// <summary>
        /// TempToken is not marked required. tfa-authenticate rejects it itself when empty, while
        /// totp-validate never reads it.
        /// </summary>
        public class TFAPinParam
        {
            [Required]
            public string Pin { get; set; }
            public string TempToken { get; set; }
        }

        [HttpPost("tfa-authenticate")]
        [AllowAnonymous]
        public async Task<IActionResult> TfaAuthenticate([FromBody] TFAPinParam pin)
        {
            //check against server state, if closed, no signins
            if (serverState.IsClosed && License.ActiveKey.KeyDoesNotNeedAttention)
            {
                // Closed blocks this step only while the license key needs no attention. Otherwise
                // the request goes on, and ReturnUserCredsOnSuccessfulAuthentication still admits
                // only user 1 while closed.
                return StatusCode(503, new ApiErrorResponse(ApiErrorCode.API_CLOSED, null, serverState.Reason));
            }

            // An empty TempToken is rejected here. That stops an empty value from matching a user
            // whose token was cleared after a previous use.
            if (string.IsNullOrWhiteSpace(pin.Pin) || string.IsNullOrWhiteSpace(pin.TempToken))
            {
                await Task.Delay(3000);
                return StatusCode(401, new ApiErrorResponse(ApiErrorCode.AUTHENTICATION_FAILED));
            }

            // The user must still be active, allowed to log in and have two-factor on. Turning any
            // of these off between the two steps makes the PIN step fail.
            var user = await ct.User.Where
            (z =>
            z.TempToken == pin.TempToken
            && z.Active == true
            && z.AllowLogin == true
            && z.TwoFactorEnabled == true
            ).FirstOrDefaultAsync();


            if (user != null)
            {
                if (string.IsNullOrWhiteSpace(user.TotpSecret))
                {
                    await Task.Delay(3000);
                    return BadRequest(new ApiErrorResponse(ApiErrorCode.INVALID_OPERATION, "generalerror", "2fa not activated"));
                }

                // The issuer label must match the one in the QR code URI built in
                // GenerateAndSendTOTP.
                var tfa = new TwoFactorAuth("GarroNex");
                // Spaces are removed so a code typed as "123 456" is checked as "123456".
                if (!tfa.VerifyCode(user.TotpSecret, pin.Pin.Replace(" ", "").Trim()))
                {
                    await Task.Delay(3000);
                    return StatusCode(401, new ApiErrorResponse(ApiErrorCode.AUTHENTICATION_FAILED));
                }

                //clear temp token so can't re-use
                user.TempToken = string.Empty;
                // The token is cleared only after a correct PIN. A wrong PIN leaves it in place,
                // so the same token can be retried.
                await ct.SaveChangesAsync();

                return await ReturnUserCredsOnSuccessfulAuthentication(user);
            }

            await Task.Delay(3000);
            return StatusCode(401, new ApiErrorResponse(ApiErrorCode.AUTHENTICATION_FAILED));
        }



        private async Task<IActionResult> ReturnUserCredsOnSuccessfulAuthentication(User u)
        {
            bool licenseLockout = false;
            // While closed or in migrate mode, only the user with Id 1 gets past this point.
            // Everyone else gets the server state's error code and reason.
            if (serverState.IsClosed || serverState.IsMigrateMode)
            {
                //only the superuser may log in
                if (u.Id != 1)
                {
                    return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
                }
                else //check for license lockout
                {
                    // This is a plain substring test on the reason text. If that message wording
                    // changes, licenseLockout stays false.
                    if (serverState.Reason.Contains("E1020 - Active count exceeded capacity"))
                    {
                        licenseLockout = true;
                    }
                }
            }


            //Normal login
            //check to see if we need to limit login for whatever reason and prevent it here
            //YES it's a little redundant with above that checks if closed and not superuser
            //but this is IsOpsOnly and you need specific role
            if (u.Id != 1 && serverState.IsOpsOnly && !u.Roles.HasFlag(AuthorizationRoles.OpsAdmin) && !u.Roles.HasFlag(AuthorizationRoles.OpsAdminRestricted))
            {
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            }

            var key = System.Text.Encoding.ASCII.GetBytes(ServerBootConfig.AYANOVA_JWT_SECRET);
            var dtNow = new DateTimeOffset(DateTime.Now.ToUniversalTime());
            // The expiry is JWT_LIFETIME_DAYS after now, in UTC. For example, a login at 12:00 UTC
            // on the 1st expires at 12:00 UTC on the 6th.
            var dtExpireUTC = new DateTimeOffset(DateTime.Now.AddDays(JWT_LIFETIME_DAYS).ToUniversalTime());

            // The download key gets the same '=' and '+' stripping and the same expiry as the
            // login token, so both end together.
            string DownloadToken = Hasher.GenerateSalt();
            DownloadToken = DownloadToken.Replace("=", "");
            DownloadToken = DownloadToken.Replace("+", "");
            u.DlKey = DownloadToken;
            u.DlKeyExpire = dtExpireUTC.UtcDateTime;


            // exp is epoch seconds written as a string, and id is the user id. Both are signed
            // with the boot-time secret using HS256.
            var payload = new Dictionary<string, object>()
            {
                { "exp", dtExpireUTC.ToUnixTimeSeconds().ToString() },  //correct format is a string epoch - lowercase exp
                { "iss", "garronex.com" },   //issuer should be garronex.com only no other connection here to server is allowed so only signed jwt's are compared and work with no interaction
				{ "id", u.Id.ToString() },
            };

            //NOTE:  The JWT Id (jti) is OPTIONAL for the JWT standard.
            //It's to prevent replay of the token within an exp window if it was posted over http instead of https!
            //Which should NOT be possible if server is installed correctly

            //Url safe option is NOT used because that's what's being requested

            string token = Jose.JWT.Encode(payload, key, JwsAlgorithm.HS256);

            //Store in DB to check against
            u.CurrentAuthToken = token;
            // The issued token is stored on the user. Each new login overwrites the previously
            // stored token.
            u.LastLogin = DateTime.UtcNow;
            // This save stores the token, the download key and LastLogin before the customer
            // parent check below.
            await ct.SaveChangesAsync();
            log.LogInformation($"User \"{u.Name}\" logged in from \"{HttpContext.Connection.RemoteIpAddress.ToString()}\" ok");

            //BUILD A USER CONTACT CUSTOMER (or a HeadOffice staff contact) RIGHTS PROFILE 
            //TO SEND BACK which is basically a User with special considerations and login access to customer portal interface
            if (u.UserType == UserType.Customer || u.UserType == UserType.HeadOffice)
            {
                //DETERMINE CUSTOMER RIGHTS PROFILE
                var r = await UserBiz.CustomerUserEffectiveRightsAsync(u.Id);
                //if inactive at customer or HO level, then no portal login, big fail.
                if (!r.EntityActive)
                {
                    // A customer or head-office user whose parent entity is inactive gets the same
                    // generic 401 as a bad password.
                    log.LogInformation("Customer contact user \"" + u.Name + "\" attempted login was denied due to inactive parent (Customer or HeadOffice)");
                    await Task.Delay(3000);
                    return StatusCode(401, new ApiErrorResponse(ApiErrorCode.AUTHENTICATION_FAILED));
                }
                //return with special things for customer contact user portal
                return Ok(ApiOkResponse.Response(new
                {
                    Token = token,
                    u.Name,
                    u.UserType,
                    Roles = ((int)u.Roles).ToString(), //note: using flags enum only works this way, a non-flags enum sees "3" less than "4" as invalid whereas [Flags] feels that 3 includes 4, and it is a string because it breaks the json parse as int followed by comma and numbers.. don't ask!
                    DownloadToken,
                    u.TwoFactorEnabled,
                    //Customer rights profile
                    CustomerRightsProfile = r
                }));
            }

            //return normal login
            return Ok(ApiOkResponse.Response(new
            {
                Token = token,
                u.Name,
                u.UserType,
                Roles = ((int)u.Roles).ToString(), //note: using flags enum only works this way, a non-flags enum sees "3" less than "4" as invalid whereas [Flags] feels that 3 includes 4, and it is a string because it breaks the json parse as int followed by comma and numbers.. don't ask!
                DownloadToken,
                u.TwoFactorEnabled,
                LicenseLockout = licenseLockout
            }));
        }



        public class ChangePasswordParam
        {
            [Required]
            public string LoginName { get; set; }
            [Required]
            public string OldPassword { get; set; }
            [Required]
            public string NewPassword { get; set; }
            [Required]
            public string ConfirmPassword { get; set; }
        }


        // POST: auth/change-password
        /// <summary>
        /// Change password method for user themselves, requires current password
        /// </summary>
        /// <param name="changecreds">Uses an object with UserName (LoginName), OldPassword and NewPassword</param>
        /// <response code="401">Authentication fail. Not recommended to divulge that a user name exists</response>   
        [HttpPost("change-password")]
        public async Task<IActionResult> ChangePassword([FromBody] ChangePasswordParam changecreds)
        {
            // Changes to passwords and two-factor settings are refused unless the server is fully
            // open. Sign-in only limits who may log in.
            if (!serverState.IsOpen)
            {
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            }

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            if (string.IsNullOrWhiteSpace(changecreds.OldPassword) || string.IsNullOrWhiteSpace(changecreds.LoginName))
            {
                await Task.Delay(3000);
                return StatusCode(401, new ApiErrorResponse(ApiErrorCode.AUTHENTICATION_FAILED));
            }

            if (string.IsNullOrWhiteSpace(changecreds.NewPassword))
                return BadRequest(new ApiErrorResponse(ApiErrorCode.VALIDATION_REQUIRED, "NewPassword", null));

            if (changecreds.NewPassword != changecreds.ConfirmPassword)
                return BadRequest(new ApiErrorResponse(ApiErrorCode.VALIDATION_INVALID_VALUE, "ConfirmPassword", "NewPassword does not match ConfirmPassword"));

            // AsNoTracking is used because this method never saves the user itself. The password
            // change goes through UserBiz by id.
            var userlist = await ct.User.AsNoTracking().Where(z => z.Login == changecreds.LoginName).ToListAsync();

            foreach (User u in userlist)
            {
                var hashedText = Hasher.hash(u.Salt, changecreds.OldPassword);
                if (hashedText == u.Password)
                {
                    // The active and allow-login checks run only after the password matches, and
                    // they fail with the same generic 401.
                    if (!u.Active || !u.AllowLogin)
                    {
                        await Task.Delay(3000);
                        return StatusCode(401, new ApiErrorResponse(ApiErrorCode.AUTHENTICATION_FAILED));
                    }

                    // The matched account must be the one behind the caller's own token. Knowing
                    // another user's password does not let you change it here.
                    if (u.Id != UserIdFromContext.Id(HttpContext.Items))
                    {
                        await Task.Delay(3000);
                        return StatusCode(401, new ApiErrorResponse(ApiErrorCode.AUTHENTICATION_FAILED));
                    }

                    //change password
                    UserBiz biz = UserBiz.GetBiz(ct, HttpContext);
                    // A successful change returns 204 with no body.
                    await biz.ChangePasswordAsync(u.Id, changecreds.NewPassword);
                    return NoContent();
                }
            }

            //no match fail
            await Task.Delay(3000);
            return BadRequest(new ApiErrorResponse(ApiErrorCode.AUTHENTICATION_FAILED));
        }


        public class ResetPasswordParam
        {
            [Required]
            public string PasswordResetCode { get; set; }
            [Required]
            public string Password { get; set; }
        }
        //reset-password
        // POST: auth/reset-password
        /// <summary>
        /// Reset password method for user themselves, requires reset code sent via email
        /// </summary>
        /// <param name="resetcreds">PasswordResetCode and Password</param>
        /// <response code="400">Reset code missing, invalid or expired</response>   
        [HttpPost("reset-password")]
        [AllowAnonymous]
        public async Task<IActionResult> ResetPassword([FromBody] ResetPasswordParam resetcreds)
        {
            if (!serverState.IsOpen)
            {
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            }

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            if (string.IsNullOrWhiteSpace(resetcreds.PasswordResetCode))
            {
                await Task.Delay(3000);
                return BadRequest(new ApiErrorResponse(ApiErrorCode.VALIDATION_REQUIRED, "PasswordResetCode", "Reset code is required"));
            }

            if (string.IsNullOrWhiteSpace(resetcreds.Password))
            {
                await Task.Delay(3000);
                return BadRequest(new ApiErrorResponse(ApiErrorCode.VALIDATION_REQUIRED, "Password", "Password is required"));
            }

            // The user is found by the reset code alone, so the code acts as the credential.
            // Whitespace-only codes were already rejected above.
            var user = await ct.User.AsNoTracking().Where(z => z.PasswordResetCode == resetcreds.PasswordResetCode).FirstOrDefaultAsync();
            if (user == null)
            {
                await Task.Delay(3000);
                return BadRequest(new ApiErrorResponse(ApiErrorCode.VALIDATION_INVALID_VALUE, "PasswordResetCode", "Reset code not valid"));
            }

            if (string.IsNullOrWhiteSpace(user.PasswordResetCode) || !user.PasswordResetCodeExpire.HasValue)
            {
                await Task.Delay(3000);
                return BadRequest(new ApiErrorResponse(ApiErrorCode.VALIDATION_INVALID_VALUE, "PasswordResetCode", "Reset code not valid"));
            }

            //Check for expired code
            var epoch = new DateTimeOffset(DateTime.Now.ToUniversalTime()).DateTime;
            // Both sides are compared in UTC. A code whose expiry is exactly now is still
            // accepted.
            if (user.PasswordResetCodeExpire < epoch)
            {
                await Task.Delay(3000);
                return BadRequest(new ApiErrorResponse(ApiErrorCode.NOT_AUTHORIZED, "PasswordResetCodeExpire", "Reset code has expired"));
            }

            //change password
            UserBiz biz = UserBiz.GetBiz(ct, HttpContext);
            await biz.ChangePasswordAsync(user.Id, resetcreds.Password);
            return NoContent();
        }

        // POST: auth/request-reset-password/{id}
        /// <summary>
        /// POST method to send a user an email with a password reset code
        /// </summary>
        /// <remarks>
        /// This sends a user an email with a reset code to enter where the new password 
        /// is entered along with this code.
        /// Requires rights to modify users.
        /// 
        /// Sample request:
        /// 
        ///     POST /auth/request-reset-password/{id}
        /// </remarks>
        /// <param name="id">Id of user to be reset</param>
        /// <response code="400">Reset code could not be sent</response>   
        [HttpPost("request-reset-password/{id}")]
        public async Task<IActionResult> SendPasswordResetCode([FromRoute] long id, ApiVersion apiVersion)
        {
            if (!serverState.IsOpen)
            {
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            }

            // The business object is created first because the role check needs its BizType.
            UserBiz biz = UserBiz.GetBiz(ct, HttpContext);

            //POWER USER AUTH:
            if (!Authorized.HasModifyRole(HttpContext.Items, biz.BizType))
            {
                return StatusCode(403, new ApiNotAuthorizedResponse());
            }

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            var result = await biz.SendPasswordResetCode(id);
            // A result of 0 means UserBiz refused. Its error list is returned after the usual 3
            // second wait.
            if (result == 0)
            {
                await Task.Delay(3000);
                return BadRequest(new ApiErrorResponse(biz.Errors));
            }
            return Ok(ApiOkResponse.Response(new { result }));
        }

        ///Two factor authentication

        [HttpGet("totp")]
        public async Task<IActionResult> GenerateAndSendTOTP(ApiVersion apiVersion)
        {
            if (!serverState.IsOpen)
            {
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            }

            UserBiz biz = UserBiz.GetBiz(ct, HttpContext);

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            long UserId = UserIdFromContext.Id(HttpContext.Items);

            // The user is loaded with tracking so the new secret below is saved by
            // SaveChangesAsync.
            User u = await ct.User.FirstOrDefaultAsync(z => z.Id == UserId);
            if (u == null)
            {
                return StatusCode(403, new ApiNotAuthorizedResponse());
            }

            // A new secret is refused once two-factor is on. Otherwise an enabled user's codes
            // could be silently replaced.
            if (u.TwoFactorEnabled)
            {
                //Already enabled correctly?
                return BadRequest(new ApiErrorResponse(ApiErrorCode.INVALID_OPERATION, "generalerror", "2fa already enabled"));
            }

            //Setup Two Factor Auth override to use GarroNex and 6 digit code
            var tfa = new TwoFactorAuth("GarroNex");

            //make a new secret key and save in user
            u.TotpSecret = tfa.CreateSecret(160);
            // Each call replaces any earlier secret that was not yet confirmed, so a QR code from
            // a previous call stops verifying.
            await ct.SaveChangesAsync();

            //generate the QR code in png format and return along with TOTP secret
            // Manually construct TOTP URI to include digits parameter
            // This ensures authenticator apps generate 6-digit codes
            var totpUri = $"otpauth://totp/GarroNex:{u.Name}?secret={u.TotpSecret}&issuer=GarroNex&algorithm=SHA1&digits=6&period=30";

            //Generate QR using embedded QRCoder NuGet (less code but less control for future?)
            //This is the only way to be sure 6 digits (8 was defaut but some clients can't handle that)
            QRCodeGenerator qrGenerator = new QRCodeGenerator();
            // Error correction level Q keeps the code readable even if part of it is damaged.
            QRCodeData qrCodeData = qrGenerator.CreateQrCode(totpUri, QRCodeGenerator.ECCLevel.Q);
            PngByteQRCode qrCode = new PngByteQRCode(qrCodeData);
            // The PNG is drawn at 3 pixels per module and returned as base64, next to the same
            // secret in plain text for manual entry.
            string qrCodePng = Convert.ToBase64String(qrCode.GetGraphic(3, true));

            return Ok(ApiOkResponse.Response(new
            {
                Secret = u.TotpSecret,
                QRCode = qrCodePng
            }));

        }


        //ValidateTOTP - POST to validate new key and return result to activate 2fa login on server side
        [HttpPost("totp-validate")]
        public async Task<IActionResult> ValidateTOTP([FromBody] TFAPinParam pin, ApiVersion apiVersion)
        {
            if (!serverState.IsOpen)
            {
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            }

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));


            long UserId = UserIdFromContext.Id(HttpContext.Items);

            User u = await ct.User.FirstOrDefaultAsync(z => z.Id == UserId);

            if (u == null)
            {
                await Task.Delay(3000);
                return StatusCode(403, new ApiNotAuthorizedResponse());
            }

            if (u.TwoFactorEnabled)
            {
                await Task.Delay(3000);
                return BadRequest(new ApiErrorResponse(ApiErrorCode.INVALID_OPERATION, "generalerror", "2fa already enabled"));
            }


            if (string.IsNullOrWhiteSpace(u.TotpSecret))
            {
                await Task.Delay(3000);
                return BadRequest(new ApiErrorResponse(ApiErrorCode.INVALID_OPERATION, "generalerror", "2fa activation code not requested yet (missed a step?)"));
            }

            //Setup Two Factor Auth override to use GarroNex and 6 digit code
            var tfa = new TwoFactorAuth("GarroNex");

            // Pin is required by model validation, so it is not null here. Spaces are stripped as
            // in the sign-in step.
            var ret = tfa.VerifyCode(u.TotpSecret, pin.Pin.Replace(" ", "").Trim());

            //IF GOOD: don't forget to SAVE to user that they're ENABLED! 
            //if bad, don't save anything but send incorrect PIN ok reply
            if (ret)
            {
                // Two-factor is switched on only after a code from the new secret checks out.
                // Until then, PostCreds skips the PIN step.
                u.TwoFactorEnabled = true;
                await ct.SaveChangesAsync();
            }
            else //make em wait a few seconds to discourage brute force
            {
                await Task.Delay(3000);
            }


            // A wrong code still returns 200, with Valid set to false. The client must read the
            // flag, not the status code.
            return Ok(ApiOkResponse.Response(new
            {
                Valid = ret
            }));

        }




        //TOTP DISABLE
        [HttpPost("totp-disable/{id}")]
        public async Task<IActionResult> DisableTOTP([FromRoute] long id, ApiVersion apiVersion)
        {
            if (!serverState.IsOpen)
            {
                return StatusCode(503, new ApiErrorResponse(serverState.ApiErrorCode, null, serverState.Reason));
            }

            if (!ModelState.IsValid)
                return BadRequest(new ApiErrorResponse(ModelState));

            //allow for self disable or if you have user mod rights (legacy forgot 2fa proceduyre)
            long UserId = UserIdFromContext.Id(HttpContext.Items);
            // A user may disable their own two-factor. Turning it off for anyone else needs the
            // right to modify users.
            if (id != UserId && !Authorized.HasModifyRole(HttpContext.Items, Biz.AyaType.User))
            {
                return StatusCode(403, new ApiNotAuthorizedResponse());
            }

            User u = await ct.User.FirstOrDefaultAsync(z => z.Id == id);
            // A missing user gets 403, the same as a refused request, so probing ids does not
            // reveal which ones exist.
            if (u == null)
            {
                //scamming/fuzzing so just say not authorized trying to find out who has or has not 2fa
                return StatusCode(403, new ApiNotAuthorizedResponse());
            }

            //clear all 2fa settings for this user
            u.TotpSecret = null;
            // The temporary token is cleared too, so a PIN step already in progress can no longer
            // finish.
            u.TempToken = null;
            // With the flag off, the next password login issues a full token straight away.
            u.TwoFactorEnabled = false;
            await ct.SaveChangesAsync();

            return NoContent();

        }



        //GENERATE RENDERING JWT TOKEN
        /// <summary>
        /// Generate a report rendering token and optionally override the language of the report with a given language ID. 
        /// </summary>
        /// <param name="overrideLanguageId">The ID of the language to override if, for example a user wants a French report from an English GarroNex instance</param>
        /// <returns></returns>
        internal static string GenRpt(long overrideLanguageId)
        {
            var key = System.Text.Encoding.ASCII.GetBytes(ServerBootConfig.AYANOVA_JWT_SECRET);
            var dtNow = new DateTimeOffset(DateTime.Now.ToUniversalTime());

            // The timeout is in minutes. For example, a value of 10 gives an exp 10 minutes after
            // the call.
            var dtExpireUTC = new DateTimeOffset(DateTime.Now.AddMinutes(ServerBootConfig.AYANOVA_REPORT_RENDERING_TIMEOUT).ToUniversalTime());

            // The id is fixed to "1" whatever the caller, and rpl carries the language override as
            // a string.
            var payload = new Dictionary<string, object>()
            {
                { "exp", dtExpireUTC.ToUnixTimeSeconds().ToString() },
                { "iss", "garronex.com" },
                { "id", "1" },
                { "rpl", overrideLanguageId.ToString() }
            };

            // This is signed with the same secret and algorithm as login tokens, so it is checked
            // the same way.
            return Jose.JWT.Encode(payload, key, JwsAlgorithm.HS256);
        }

    }//eoc
}//eons
