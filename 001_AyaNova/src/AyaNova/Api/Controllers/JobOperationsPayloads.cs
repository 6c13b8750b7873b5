namespace AyaNova.Api.Controllers
{
    // Typed payloads of the job routes (JobOperationsController): the reply that names a new job, and the job
    // parameters under the names the job handlers read ("idList", "subject", "message").
    internal record JobIdReply<T>(T JobId);
    internal record IdListJobParameters<T>(T idList);
    internal record BatchMessageJobParameters<T1, T2, T3>(T1 idList, T2 subject, T3 message);
}
