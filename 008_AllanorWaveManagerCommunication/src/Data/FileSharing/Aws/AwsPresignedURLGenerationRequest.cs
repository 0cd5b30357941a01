/*
 * Holds the parameters of a presigned URL request and turns them into a URL query string by
 * reading its own public properties through reflection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Allanor.WaveManager.Communication.Data.FileSharing.Aws
{
    public class AwsPresignedURLGenerationRequest
    {
        public string ObjectKey { get; set; }
        public string OperationType { get; set; }
        public int ExpiresIn_S { get; set; }
        public string ContentType { get; set; }

        public string GetURLParameters()
        {
            PropertyInfo[] properties = GetType().GetProperties();
            List<string> urlParameterKeyValuePairs = new List<string>();
            foreach (PropertyInfo property in properties)
            {
                string propertyName = property.Name;
                string propertyValue = property.GetValue(this)?.ToString();
                // Null or empty values are skipped, so an unset ContentType or OperationType is
                // left out, while the int ExpiresIn_S always appears, even at 0; ObjectKey "a b"
                // with ExpiresIn_S 60 yields ObjectKey=a%20b and ExpiresIn_S=60, joined by &.
                if (!string.IsNullOrEmpty(propertyValue))
                {
                    urlParameterKeyValuePairs.Add($"{Uri.EscapeDataString(propertyName)}={Uri.EscapeDataString(propertyValue)}");
                }
            }
            return string.Join("&", urlParameterKeyValuePairs);
        }
    }
}
