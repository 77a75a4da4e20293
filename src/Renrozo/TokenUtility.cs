/*
 * Reads a JWT's expiry, either to judge whether the token is still current or to report when it
 * ends; both methods parse with JwtSecurityTokenHandler.ReadToken, and only GetExpiration catches
 * its parse errors.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;

namespace Renrozo
{
    /// <summary>
    /// JWT 토큰의 확장입니다.
    /// </summary>
    public class TokenUtility
    {
        /// <summary>
        /// JWT 토큰의 유효성을 판단합니다.
        /// </summary>
        /// <param name="token">토큰</param>
        public static bool IsValid(string token, out DateTime? expiration)
        {
            expiration = null;
            // ReadToken throws on a malformed string, and that exception reaches the caller here.
            if (!(new JwtSecurityTokenHandler().ReadToken(token) is JwtSecurityToken jwtSecurityToken))
            {
                return false;
            }
            expiration = jwtSecurityToken.ValidTo;
            DateTime? dateTime = expiration;
            DateTime utcNow = DateTime.UtcNow;
            // ValidTo is always set, so this reduces to ValidTo > UtcNow in UTC; a token expiring
            // exactly now counts as invalid.
            if (!(dateTime.HasValue ? (dateTime.GetValueOrDefault() > utcNow) : ((bool?)null).GetValueOrDefault()))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// JWT 토큰의 만료시간을 조회 합니다.
        /// </summary>
        /// <param name="token">토큰</param>
        /// <returns>만료시간</returns>
        public static DateTime GetExpiration(string token)
        {
            try
            {
                if (!(new JwtSecurityTokenHandler().ReadToken(token) is JwtSecurityToken jwtSecurityToken))
                {
                    return DateTime.MinValue;
                }
                // Returns local time, unlike the UTC value that IsValid returns.
                return jwtSecurityToken.ValidTo.ToLocalTime();
            }
            catch
            {
                return DateTime.MinValue;
            }
        }
    }
}
