/*
 * Wraps one sample and its originating result set for display, passing most properties straight
 * through to the sample. Identification readiness is computed once in the constructor and cached,
 * so CanBeIdentified and its explanation reflect the sample as it was then. IsSelectedAndClashing
 * is the only settable state, and it raises change notifications.
 */
using UnifiRawDataReader;
using Talrelor.MSDataAccess;
using Talrelor.Uep;
using ReactiveUI;

namespace UnifiReader
{
	public class SampleViewModel : ReactiveObject, ISampleViewModel
	{
		private readonly ISampleAndResultSet sampleAndResultSet;
		private readonly IdentificationReadiness identificationReadiness;
		private bool isSelectedAndClashing;

		public SampleViewModel(ISampleAndResultSet sampleAndResultSet, IAssessIdentificationReadiness idReadinessAssessor)
		{
			this.sampleAndResultSet = sampleAndResultSet;
			// FragmentationMethod reads sampleAndResultSet.Sample, so the field assignment on the
			// line above must run first; otherwise the property would dereference a null field.
			identificationReadiness = idReadinessAssessor.GetIdentificationReadiness(FragmentationMethod, sampleAndResultSet.Sample.HasPeptide3DResults);
		}

		public string NameAndReplicate
		{
			// The sample's Name already carries the replicate, as "A [2]" (SampleReader builds it
			// with NameWithReplicateNumber).
			get { return sampleAndResultSet.Sample.Name; }
		}


		public ISampleAndResultSet SampleAndResultSet
		{
			get { return sampleAndResultSet; }
		}

		public IResultSet ResultSet
		{
			get { return sampleAndResultSet.OriginatingResultSet; }
		}

		public FragmentationMethod FragmentationMethod
		{
			get { return sampleAndResultSet.Sample.FragmentationMethod; }
		}

		public bool HasIonMobilityData
		{
			get { return sampleAndResultSet.Sample.HasDriftTime; }
		}

		public bool HasLockMassCorrectionData
		{
			get { return sampleAndResultSet.Sample.HasLockMassCorrectionData; }
		}

		public int? ReplicateNumber
		{
			get { return sampleAndResultSet.Sample.ReplicateNumber; }
		}

		public bool CanBeIdentified
		{
			get { return identificationReadiness.IsReady; }
		}

		public string CanBeIdentifiedExplanation
		{
			get { return identificationReadiness.Explanation; }
		}

		public bool IsSelectedAndClashing
		{
			get { return isSelectedAndClashing;}
			// RaiseAndSetIfChanged stores the value and notifies observers only when it differs
			// from the current one, so setting the same flag twice raises one notification.
			set { this.RaiseAndSetIfChanged(ref isSelectedAndClashing, value); }
		}
	}
}
