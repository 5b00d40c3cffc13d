/*
 * Checks a purchase receipt with the Parse cloud function validatePurchase, sending the product
 * id, the store from DataLoader's settings and the receipt. A coroutine then polls the task once a
 * frame. The callback gets the server's verdict and a null message, or false and the error's
 * message. If the task has already ended, the callback runs inside Validate itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Parse;
using UnityEngine;
using UnityEngine.Purchasing;

public class GarlevanParseInAppValidationManager : Singleton<GarlevanParseInAppValidationManager> {
    #region Consts
    private const string m_validateFunction = "validatePurchase";
    #endregion

    #region Validate
    public void Validate(Product product, Action<bool, string> callback)
    {
        Debug.Log("PARSE VALIDATION: Validate: " + product.definition.id);
        var parameters = new Dictionary<string, object> {
            { "productId", product.definition.id },
            { "store", Singleton<DataLoader>.Instance.AppStore.ToString() },
            { "receipt", product.receipt }
        };
        StartCoroutine(WaitForValidation(ParseCloud.CallFunctionAsync<bool>(m_validateFunction, parameters), callback));
    }

    //ответ сервера приходит в другом потоке: ждем его в корутине
    IEnumerator WaitForValidation(Task<bool> task, Action<bool, string> callback)
    {
        while (!task.IsCompleted) {
            yield return null;
        }

        if (task.IsFaulted) {
            callback(false, task.Exception.InnerException.Message);
        }
        else {
            callback(task.Result, null);
        }
    }
    #endregion
}
