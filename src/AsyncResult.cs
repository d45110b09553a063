/// <summary>
/// Holds the outcome of an operation: Success sets success to true, while Error leaves it false and
/// stores the message and code.
/// </summary>
public class AsyncResult
{
    public bool success;

    public string error;

    public int errorCode;

    public static AsyncResult Success()
    {
        return new AsyncResult { success = true };
    }

    public static AsyncResult Error(string error = "", int errorCode = 0)
    {
        return new AsyncResult { error = error, errorCode = errorCode };
    }
}
