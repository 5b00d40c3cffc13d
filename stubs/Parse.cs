// Stand-in for the game's Parse server (Parse SDK: ParseCloud): its purchase-validation cloud function only.
// It refuses a receipt unless a test's own call sets ReceiptsApproved.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Parse {
    public static class ParseCloud {
        public static bool ReceiptsApproved;

        public static Task<T> CallFunctionAsync<T>(string name, IDictionary<string, object> parameters)
        {
            if (name != "validatePurchase")
                return Task.FromException<T>(new Exception("Function not found: " + name));
            if (!ReceiptsApproved || parameters["receipt"] == null)
                return Task.FromException<T>(new Exception("receipt not valid"));
            return Task.FromResult((T)(object)true);
        }
    }
}
