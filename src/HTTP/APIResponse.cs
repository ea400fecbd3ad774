/*
 * Response envelope with a code, a message and a typed payload, plus ready-made OK and
 * Unauthorized replies.
 */
using System;

namespace Common.HTTP
{
    public enum ERROR_CODE
    {
        OK = 0,
        UNAUTHORIZED = 401,
        ERROR = -1
    }
    public class BaseAPIResponse<T>
    {
        public ERROR_CODE code { set; get; }
        public String msg { set; get; }
        public T data { set; get; }
    }

    public  class APIResponse: BaseAPIResponse<Object>
    {
        /// <summary>
        /// Each read builds a new instance, so callers can change the returned object without
        /// affecting later reads.
        /// </summary>
        public static APIResponse Unauthorized
        {
            get => new APIResponse() { code = ERROR_CODE.UNAUTHORIZED, msg = "Unauthorized" };
        }
        public static APIResponse Ok
        {
            get => new APIResponse() { code = ERROR_CODE.OK, msg = "OK"};
        }
    }

 }
