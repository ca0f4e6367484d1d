/*
 * Contract for two help actions, each taking no arguments and returning nothing.
 */
namespace UnifiReader
{
    public interface ILaunchUnifiFaqs
    {
        void ExplainHowToFixUnprocessedMseData();

        void LearnMoreAboutMissingLockMassCorrectionDataUnifi();
    }
}
