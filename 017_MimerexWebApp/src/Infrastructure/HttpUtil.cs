/*
 * Builds the filename portion of a Content-Disposition header, chosen by User-Agent: Android
 * clients get a plain quoted name with unsupported characters replaced, all others get the UTF-8
 * percent-encoded filename* form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;

namespace Mimerex.WebApp.Infrastructure;

public static class HttpUtil
{
    public static string HttpHeaderFilename(string source, HttpRequest request)
    {
        // Null or empty names are returned unchanged.
        if (string.IsNullOrEmpty(source))
        {
            return source;
        }

        string resultFileName = null;

        var userAgent = request.Headers["User-Agent"].ToString().ToLowerInvariant();

        if (userAgent.Contains("android"))
        {
            resultFileName = $"attachment; filename=\"{MakeAndroidSafeFileName(source)}\"";
        }
        else
        {
            // For example "Zpráva 1.pdf" becomes filename*=UTF-8''Zpr%C3%A1va%201.pdf.
            resultFileName = $"filename*=UTF-8''{Uri.EscapeDataString(source)}";
        }

        return resultFileName;
    }

    /// <summary>
    /// Used only as a lookup set of characters kept as they are.
    /// </summary>
    private static readonly Dictionary<char, char> AndroidAllowedChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ._-+,@£$€!½§~\'=()[]{}0123456789".ToDictionary(c => c, c => c);

    private static string MakeAndroidSafeFileName(string fileName)
    {
        var charArray = fileName.ToCharArray();
        // Every other char becomes '_', so "Zpráva 1.pdf" becomes "Zpr_va_1.pdf".
        for (var i = 0; i < charArray.Length; i++)
        {
            if (!AndroidAllowedChars.ContainsKey(charArray[i]))
            {
                charArray[i] = '_';
            }
        }

        return new string(charArray);
    }
}
