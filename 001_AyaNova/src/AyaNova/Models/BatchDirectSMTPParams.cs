/*
 * Carries a data list selection together with a subject and plain-text and HTML bodies, all to be
 * applied in one batch.
 */
namespace AyaNova.Models

{
#pragma warning disable 1591

    public class BatchDirectSMTPParams
    {
        public DataListSelectedRequest SelectedRequest { get; set; } = default!;
        public string Subject { get; set; } = default!;
        public string TextBody { get; set; } = default!;
        public string HTMLBody { get; set; } = default!;
    }
}
