namespace GALREVAN.Framework.Common.Responses
{
    using System;
    using System.Collections.Generic;

    /// <summary>Result codes, valued as the HTTP status that carries them.</summary>
    public enum Code
    {
        Success = 200,
        BadRequest = 400,
        Forbidden = 403,
        NotFound = 404,
        ServerError = 500
    }

    public class Response
    {
        public Code Code { get; set; } = Code.Success;
        public string Message { get; set; } = "Success";
    }

    public class ResponseError : Response
    {
        public ResponseError(Code code, string message)
        {
            Code = code;
            Message = message;
        }
    }

    public class ResponseObject<T> : Response
    {
        public ResponseObject(T data)
        {
            Data = data;
        }

        public T Data { get; set; }
    }

    public class ResponseList<T> : ResponseObject<List<T>>
    {
        public ResponseList(List<T> data) : base(data) { }
    }

    public class Pagination<T>
    {
        public List<T> Content { get; set; }
        public int TotalRecords { get; set; }
        public int Page { get; set; }
        public int Size { get; set; }
    }

    public class ResponsePagination<T> : ResponseObject<Pagination<T>>
    {
        public ResponsePagination(Pagination<T> data) : base(data) { }
    }

    public class ResponseUpdate : ResponseObject<object>
    {
        public ResponseUpdate(Guid id) : base(new { Id = id }) { }
    }

    public class ResponseDelete : ResponseObject<object>
    {
        public ResponseDelete(Guid id, string name) : base(new { Id = id, Name = name }) { }
    }

    public class ResponseDeleteMulti : ResponseList<ResponseDelete>
    {
        public ResponseDeleteMulti(List<ResponseDelete> data) : base(data) { }
    }
}
