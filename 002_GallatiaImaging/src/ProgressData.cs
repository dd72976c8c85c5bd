namespace Gallatia.Imaging
{
    // Sent with progress by multi-phase filters: the phase's name, and whether a phase just ended.
    public class ProgressData
    {
        public bool PhaseCompleted { get; set; }
        public string PhaseName { get; set; }
    }
}
