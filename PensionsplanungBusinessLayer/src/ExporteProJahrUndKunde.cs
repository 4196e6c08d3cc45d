using System;
namespace Pensionsplanung.BusinessLayer
{
    public class ExporteProJahrUndKunde
    {

        /// <summary>
        /// Gets or sets the kon identifier.
        /// </summary>
        /// <value>
        /// The kon identifier.
        /// </value>
        public Guid konId { get; set; }

        /// <summary>
        /// Anzahl counts exports for this Jahr and konId.
        /// </summary>
        public int Anzahl { get; set; }

        public int Jahr { get; set; }

        /// <summary>
        /// MaxDate and MinDate are the last and first export dates of that group.
        /// </summary>
        public DateTime MaxDate { get; set; }
        public DateTime MinDate { get; set; }
    }
}
