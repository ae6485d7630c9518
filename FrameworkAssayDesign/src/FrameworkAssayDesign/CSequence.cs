namespace FrameworkAssayDesign 
{
	#region using statements
		using System;
		using System.Collections;
		using Telvonix.SequenceFramework.Sequence;
		using Telvonix.SequenceFramework.Analysis;
		using Telvonix.SequenceFramework.Exceptions;
	#endregion

	#region delegates
		public delegate void SequenceHandler(CSequence sequence, System.EventArgs e);
	#endregion

	/// <summary>
	/// Class that encapsulates a sequence including polymorphisms.
	/// Keeps track of DNATarget and PCR primer regions
	/// </summary>
	public class CSequence
	{
		#region SequenceHandler events
			/// <summary>
			/// Event that indicates that the sequence has been changed.
			/// Signals changes of representation variables
			/// </summary>
			public event SequenceHandler SequenceChanged;

			/// <summary>
			/// Event that indicates that preferred alleles for the sequence have been changed.
			/// Signals changes of preferred sequecne variables
			/// </summary>
			public event SequenceHandler PreferredAllelesChanged;

			/// <summary>
			/// Event that indicates that the target region has been changed.
			/// </summary>
			public event SequenceHandler TargetRegionChanged;

			/// <summary>
			/// Event that indicates that the forward PCR region has been changed.
			/// </summary>
			public event SequenceHandler ForwardPCRPrimerRegionChanged;

			/// <summary>
			/// Event that indicates that the reverse PCR region has been changed.
			/// </summary>
			public event SequenceHandler ReversePCRPrimerRegionChanged;

			/// <summary>
			/// Event that indicates that a polymorphism has been named.
			/// </summary>
			public event SequenceHandler PolymorphismNameChanged;

			/// <summary>
			/// Event that indicates that the length of the template has been changed.
			/// </summary>
			public event SequenceHandler TemplateLengthChanged;
		#endregion

		private Region forwardPCRPrimerRegion;
		private Region reversePCRPrimerRegion;
		private Region targetRegion;
		private CPolymorphismCollection polymorphisms;
		private string polyNames;
		private ArrayList polyNamesArray;
		private ArrayList unknownSequences;
		private Template template;

		/// <summary>
		/// Needed by Designer
		/// </summary>
		private void InitializeComponent()
		{
			this.polymorphisms = new CPolymorphismCollection();
			this.unknownSequences = new ArrayList();
			this.forwardPCRPrimerRegion = new Region();
			this.reversePCRPrimerRegion = new Region();
			this.targetRegion = new Region();
			this.polyNamesArray = new ArrayList();
			this.polyNames = string.Empty;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public CSequence()
		{		
			// Collections and empty regions must exist before anything else runs, because the
			// region setters and SetPolymorphisms read them without null checks.
			this.InitializeComponent();
		
			this.template = new Template();
		}

		/// <summary>
		/// Assigns a new sequence to the template
		/// </summary>
		/// <param name="sequence">New sequence</param>
		public void SetSequence(string sequence) 
		{
			template.SetSequence(sequence);
			// Polymorphism wrappers are rebuilt from the new template so that the list never
			// points at subsequences of the old one.
			SetPolymorphisms();

			if (this.SequenceChanged != null) 
			{
				this.SequenceChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Takes an existing sequence and assigns it to the template
		/// </summary>
		/// <param name="sequence">Sequence that should replace the current template</param>
		public void SetTemplate(Sequence sequence)
		{
			Template oldTemplate = template;
			// The cast throws InvalidCastException when the given sequence is not a Template, and
			// in that case the current template has already been replaced.
			this.template = (Template)sequence;

			this.SetPolymorphisms();

			// Compares with the previous template so that TemplateLengthChanged fires only when
			// the representation length really changes.
			if (this.TemplateLengthChanged != null && this.template.Representation.Length != oldTemplate.Representation.Length)
				this.TemplateLengthChanged(this, System.EventArgs.Empty);

			if (this.SequenceChanged != null) 
			{
				this.SequenceChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Inserts a sequence at a position in the template
		/// </summary>
		/// <param name="edits">TextEditCollection</param>
		public void InsertSequence(TextEditCollection edits) 
		{
			int currLength = this.template.Representation.Length;
			TextEdit ted;

			//Loop in reverse to preserve offset position
			for ( int i = edits.Count - 1;  i >= 0; i-- )
			{
				// Edits are applied from last to first, so inserting a later edit does not move
				// the Start offsets of earlier ones.
				ted = edits[i];
				try {
					template.InsertSubsequence(ted.Representation, ted.Start, ted.Length, SequenceOutputNotation.AsTyped);
				} catch (Exception exc) {
					throw new NorlaroException("Failed to insert " + ted.Representation +
						"Error: " + exc.Message);
				}

				// currLength is read once, before the loop, so after the first edit that changes
				// the length this event fires again for every later edit.
				if (this.TemplateLengthChanged != null && this.template.Representation.Length != currLength)
					this.TemplateLengthChanged(this, System.EventArgs.Empty);
			}

			SetPolymorphisms();

			if (this.SequenceChanged != null) 
			{
				this.SequenceChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Adds a polymorphism at a specified position by inserting it into the template.
		/// If a name is presented, the default name of the polymorphism is replaced with that name.
		/// </summary>
		/// <param name="position">Position in Preferred sequence</param>
		/// <param name="poly">Polymorphism to add</param>
		/// <param name="name">Name of polymorphism</param>
		public void AddPolymorphism(int position, string poly, string name) 
		{
			//Check that we can parse the polymorphism
			Template temp;
			try 
			{
				//Try parsing the polymorphism
				temp = new Template(poly);
				// Input is accepted only when it parses to exactly one subsequence and that
				// subsequence is a Polymorphism; the inner throws are wrapped again by the catch
				// below.
				if (temp.Subsequences.Count==1) 
				{
					if (!(temp.Subsequences[0] is Polymorphism)) 
					{
						throw new NorlaroException("Input is not a polymorphism");
					}
				} 
				else 
				{
					throw new NorlaroException("Input is not a single polymorphism");
				}
			} catch (Exception exc) 
			{
				//No, throw an exception with the original as innerException
				throw new NorlaroException("Could not parse polymorphism", exc);
			}


			//Insert the new polymorphism into the template
			ArrayList inserted = this.template.InsertSubsequence(poly, position, 0, SequenceOutputNotation.PreferredAllele);
		
			foreach (Subsequence sub in inserted) 
			{
				// Finds the inserted subsequence by matching its text; only the first match gets
				// the name, and an empty name keeps the default.
				if (sub.Representation==poly) 
				{
					if (name.Length > 0) 
					{
						sub.Name = name;
					}
					break;
				}
			}

			// The old length is 0 because nothing is replaced, so every region past the position
			// moves by the full preferred-allele length of the new polymorphism.
			this.AdjustRegions(position, 0, poly);

			//Reassociate polymorphisms
			SetPolymorphisms();

			if (this.SequenceChanged != null) {
				this.SequenceChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Removes a polymorphism by overwriting its span in the representation with an empty
		/// string, then shrinks the regions by the length of its preferred allele.
		/// </summary>
		public void RemovePolymorphism(CPolymorphism poly) 
		{
			//Remove the polymorphism by inserting "empty" subsequence at position
			template.InsertSubsequence(string.Empty, 
				poly.PosInRepresentation, poly.Representation.Length, SequenceOutputNotation.AsTyped);

			AdjustRegions(poly.Position, poly.PreferredAllele.Length, string.Empty);

			SetPolymorphisms();

			if (this.SequenceChanged != null) 
			{
				this.SequenceChanged(this, EventArgs.Empty);
			}
		}

		public bool IsReversePCRPrimerRegionSet() {
			return this.ReversePCRPrimerRegion != null && !this.ReversePCRPrimerRegion.IsEmpty;
		}

		public bool IsForwardPCRPrimerRegionSet() {
			return this.ForwardPCRPrimerRegion != null && !this.ForwardPCRPrimerRegion.IsEmpty;
		}

		/// <summary>
		/// XML representation of sequence, including polymorphisms
		/// </summary>
		public string Xml 
		{
			get 
			{
				return template.Xml;
			}
			set 
			{
				template.Xml = value;
				this.SetPolymorphisms();
			}
		}

		/// <summary>
		/// Getter/setter for the target region
		/// Setting the target region resets the polymorphism names
		/// </summary>
		public Region TargetRegion 
		{
			get 
			{
				return this.targetRegion;
			}
			set 
			{
				if (value != null) 
				{
					// A negative start is clamped to 0, and the length is cut so the region ends
					// at the end of Preferred; for example, start 95 and length 10 on a 100-base
					// sequence give length 5.
					int start = value.Start >= 0 ? value.Start : 0;
					int length = start + value.Length <= Preferred.Length ? value.Length : Preferred.Length - start;
					int end = (start+length);
					// Ordering is checked only for a non-empty target: the forward primer has to
					// end at or before the target start, and the reverse primer has to start at or
					// after the target end.
					if (!value.IsEmpty) {
						if ( !this.ForwardPCRPrimerRegion.IsEmpty && start < this.ForwardPCRPrimerRegion.End)
							throw new NorlaroException("Target region has to be set downstream of forward pcr region");
						if ( !this.ReversePCRPrimerRegion.IsEmpty && end > this.ReversePCRPrimerRegion.Start)
							throw new NorlaroException("Target region has to be set upstream of reverse pcr region");
					}
					this.targetRegion.Start = start;
					this.targetRegion.Length = length;
					// The template's own region object is updated in place when it exists, so any
					// holder of that reference sees the new values.
					if ( this.template.TargetRegion != null ) {
						this.template.TargetRegion.Start = start;
						this.template.TargetRegion.Length = length;
					} else {
						this.template.TargetRegion = new Region(start, length);
					}
					//Update PolyNames and Start and End of DNATarget
					GetPolyNames();
			
					if (this.TargetRegionChanged != null) 
					{
						this.TargetRegionChanged(this, EventArgs.Empty);
					}
				} 
				else 
				{
					throw new NorlaroException("Target region cannot be set to null");
				}

			}
		}

		public ArrayList PolyNamesArray 
		{
			get
			{
				return polyNamesArray;
			}
			set
			{
				// The setter appends the value to the list instead of replacing it.
				polyNamesArray.Add(value);
			}
		}

		public string PolyNames
		{
			get
			{
				return polyNames;
			}
			set
			{
				polyNames = value;
			}
		}

		/// <summary>
		/// Getter/setter for the forward PCR primer region
		/// </summary>
		public Region ForwardPCRPrimerRegion 
		{
			get 
			{
				return this.forwardPCRPrimerRegion;
			}
			set 
			{
				if (value != null) 
				{
					int rStart = value.Start >= 0 ? value.Start: 0;
					int rLength = (rStart + value.Length) <= this.Preferred.Length ? value.Length : this.Preferred.Length - rStart;
				
					// A non-empty forward region has to end at or before the start of a non-empty
					// target.
					if ( !value.IsEmpty  && !TargetRegion.IsEmpty && ( rStart + rLength ) > this.TargetRegion.Start)
						throw new NorlaroException("Forward PCR region has to be set upstream of target region");
				
					this.forwardPCRPrimerRegion.Start = rStart;
					this.forwardPCRPrimerRegion.Length = rLength;

					if (this.ForwardPCRPrimerRegionChanged != null) 
					{
						this.ForwardPCRPrimerRegionChanged(this, EventArgs.Empty);
					}
				} 
				else 
				{
					throw new NorlaroException("Forward PCR region cannot be set to null");
				}
			}
		}

		/// <summary>
		/// Getter/setter for the reverse PCR primer region
		/// </summary>
		public Region ReversePCRPrimerRegion 
		{
			get 
			{
				return this.reversePCRPrimerRegion;
			}
			set 
			{
				if (value != null) 
				{
					int rStart = value.Start >= 0 ? value.Start: 0;
					int rLength = (rStart + value.Length) <= this.Preferred.Length ? value.Length : this.Preferred.Length - rStart;
				
					// A non-empty reverse region has to start at or after the end of a non-empty
					// target.
					if ( !value.IsEmpty  && !TargetRegion.IsEmpty && rStart < this.TargetRegion.End)
						throw new NorlaroException("Reverse PCR region has to be set downstream of target region");

					this.reversePCRPrimerRegion.Start = rStart;
					this.reversePCRPrimerRegion.Length = rLength;

					if (this.ReversePCRPrimerRegionChanged != null) 
					{
						this.ReversePCRPrimerRegionChanged(this, EventArgs.Empty);
					}
				} 
				else 
				{
					throw new NorlaroException("Reverse PCR region cannot be set to null");
				}
			}
		}

		/// <summary>
		/// Preferred sequence representation
		/// </summary>
		public string Preferred 
		{
			get 
			{
				return template.ToString();
			}
		}

		/// <summary>
		/// Sequence representation
		/// </summary>
		public string Representation 
		{
			get 
			{       
				return template.Representation;
			}
		}

		public Template TemplateSequence 
		{
			get 
			{
				return this.template;
			}
		}

		/// <summary>
		/// Adjust the regions that has changed
		/// </summary>
		/// <param name="start">Start of the polymorphism that has changed</param>
		/// <param name="length">Length of the old polymorphism</param>
		/// <param name="repr">The new polymorphism repr</param>
		private void AdjustRegions(int start, int length, string repr) 
		{
			Template polyTemplate = new Template(repr);
			// The change in length is measured on the preferred sequence of the new
			// representation; for example, replacing a 1-base allele with a 3-base one gives a
			// lengthDiff of 2.
			int newLength = polyTemplate.ToString().Length;
			int lengthDiff = newLength - length;
			// ChangeRegions works with positions in the preferred sequence, so start here has to
			// be given in that coordinate system.
			this.ChangeRegions(start, lengthDiff);
		}

		/// <summary>
		/// Change regions on polymorphisms
		/// </summary>
		/// <param name="polyStart"></param>
		/// <param name="lengthDiff"></param>
		private void ChangeRegions(int polyStart, int lengthDiff)
		{
			bool changed = false;
			bool revPrimChanged = false;
			bool fwPrimChanged = false;

			/***************************** FORWARD **********************************/
			if ( polyStart < forwardPCRPrimerRegion.Start ) {
				// Changed polymorphism is upstream of forward primer
				forwardPCRPrimerRegion.Start += lengthDiff;
				// Anything upstream of the forward primer also moves the reverse primer, because
				// the reverse primer lies downstream of it.
				reversePCRPrimerRegion.Start += lengthDiff;
				fwPrimChanged = true;
				revPrimChanged = true;
			} 
			else if ( polyStart >= forwardPCRPrimerRegion.Start && polyStart < forwardPCRPrimerRegion.End ){ 
				// Changed polymorphism is in forward primer
				forwardPCRPrimerRegion.Length += lengthDiff;
				reversePCRPrimerRegion.Start += lengthDiff;
				fwPrimChanged = true;
				revPrimChanged = true;
			}
			if ( polyStart < targetRegion.Start ) {
				//Changed polymorphism is upstream of target
				targetRegion.Start += lengthDiff;
				changed = true;
			}
			// An edit at the target start, or inside the target, grows or shrinks the target
			// instead of moving it.
			else if ( (polyStart == targetRegion.Start) ||  ( polyStart > targetRegion.Start && polyStart < targetRegion.End) ){
				//Changed polymorphism is in target
				targetRegion.Length += lengthDiff;
				changed = true;
			}
			/***************************** REVERSE **********************************/
			if ( polyStart >= forwardPCRPrimerRegion.End && polyStart < reversePCRPrimerRegion.Start){
				//Changed polymorphism is between fw and rvsprimer
				reversePCRPrimerRegion.Start += lengthDiff;
				revPrimChanged = true;
			}
			else if ( polyStart >= reversePCRPrimerRegion.Start && polyStart < reversePCRPrimerRegion.End ) {
				//Changed polymorphism is in reverse primer
				reversePCRPrimerRegion.Length += lengthDiff;
				revPrimChanged = true;
			}

			if (changed && this.TargetRegionChanged != null) 
			{
				this.TargetRegionChanged(this, EventArgs.Empty);
			}

			if (revPrimChanged && this.ReversePCRPrimerRegionChanged != null) 
			{
				this.ReversePCRPrimerRegionChanged(this, EventArgs.Empty);
			}

			if (fwPrimChanged && this.ForwardPCRPrimerRegionChanged != null ) 
			{
				this.ForwardPCRPrimerRegionChanged(this, EventArgs.Empty);
			}

			//update target region in template
			this.template.TargetRegion = this.targetRegion;

			if (this.PreferredAllelesChanged != null) 
			{
				this.PreferredAllelesChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Method finds the next free default polymorphism name
		/// </summary>
		/// <param name="sequences">Subsequences</param>
		/// <param name="isUnknownSequence">True if polymorphism is an unknown sequence polymorphism</param>
		/// <param name="nameStem">Prefix of the name</param>
		/// <returns>Default polymorphism name</returns>
		public string NextFreeDefaultPolyName(ArrayList sequences, bool isUnknownSequence, string nameStem) 
		{
			//Get a list of names
			int counter = 0;
			ArrayList names = new ArrayList();
			foreach (Subsequence sub in sequences) 
			{
				// Unknown sequences and ordinary polymorphisms are numbered separately, so
				// UnknownSeq1 and Position1 can both exist.
				if (isUnknownSequence) 
				{
					if ( sub is UnknownSequence)
						names.Add(sub.Name);

				}
				else if (sub is Polymorphism && !(sub is UnknownSequence)) 
				{
					names.Add(sub.Name);
				}
			}

			//Generate new names while the name exists
			bool exists = true;

			while ( exists ) 
			{
				counter++;
				string newName = nameStem + counter.ToString();

				exists = false;
				foreach (string name in names) 
				{
					if (name!=null && newName == name) 
					{
						exists = true;
						break;
					}
				}
			}
			return nameStem + counter.ToString();
		}

		/// <summary>
		/// Method that sets the polymorphims from the template
		/// The method is supposed to be called when the template changes and the polymorphisms
		/// needs to be reset
		/// </summary>
		private void SetPolymorphisms() 
		{
			//Remove all eventhandlers
			foreach (CPolymorphism p in this.polymorphisms)
				p.PreferredAlleleChanged -= new PolymorphismHandler(this.OnPreferredAlleleChanged);

			//Reset variables
			this.unknownSequences.Clear();
			this.polymorphisms.Clear();
		
			//Find the polymorphisms/unknown sequences
			ArrayList subs = template.Subsequences;
			foreach (Subsequence sub in subs)
			{
				if ( sub is Polymorphism) 
				{
					if ( sub is UnknownSequence ) 
					{
						// Unknown sequences get no PreferredAlleleChanged handler, so any allele
						// changes on them do not shift the regions.
						CPolymorphism p = new CPolymorphism((Polymorphism)sub);
						if ( p.Name == null) 
							p.Name = this.NextFreeDefaultPolyName(subs, true, "UnknownSeq");

						p.NameChanged += new PolymorphismHandler(this.OnPolyNameChanged);
						this.polymorphisms.Add(p);
						this.unknownSequences.Add(sub);
					} 
					else 
					{
						CPolymorphism p = new CPolymorphism((Polymorphism)sub);
						if ( p.Name == null )
							p.Name = this.NextFreeDefaultPolyName(subs, false, "Position");
						p.PreferredAlleleChanged += new PolymorphismHandler(this.OnPreferredAlleleChanged);
						p.NameChanged += new PolymorphismHandler(this.OnPolyNameChanged);

						this.polymorphisms.Add(p);
					}
				}
			}
		}

		public CPolymorphismCollection GetPolymorphisms() 
		{
			return this.polymorphisms;
		}

		public ArrayList GetUnknownSequences() 
		{
			return this.unknownSequences;
		}

		/// <summary>
		/// Method sets the polymorphism names of polymorphisms in the representation.
		/// </summary>
		private void GetPolyNames() 
		{
			if ( TargetRegion != null ) 
			{
				int start = TargetRegion.Start;
				int length = TargetRegion.Length;
			

				ICollection els = this.polymorphisms;
				
				this.polyNamesArray	= new ArrayList();
				this.polyNames = string.Empty;

				foreach ( CPolymorphism poly in els ) 
				{
					int polyStart = poly.Position;
					int polyLength = poly.Representation.Length;

					//Is one end of polymorphism in the target region
					if ( (polyStart >= start && polyStart < start+length) ) 
					{
						this.polyNamesArray.Add(poly.Name);
						if ( polyNames.Length > 0 )
							polyNames+= ", ";
						polyNames+= poly.Name;
					}
				}
			} else 
			{
				this.polyNames = string.Empty;
			}
		}

		private void OnPreferredAlleleChanged(CPolymorphism polymorphism, EventArgs e) 
		{
			// Disregards any annotations that has been made on the template
			if (e is PreferredAlleleChangedEventArgs ) 
			{
				// Positions are reset before the shift, so poly.Position reflects the new alleles.
				template.ResetPositions();
				int lengthDiff = ((PreferredAlleleChangedEventArgs)e).getLengthDifference();
				this.ChangeRegions(polymorphism.Position, lengthDiff);
			}
		}

		private void OnPolyNameChanged(CPolymorphism polymorphism, EventArgs e) 
		{
			//Reset polymorphism Names
			this.GetPolyNames();

			//Send events
			if ( this.PolymorphismNameChanged != null ) 
			{
				this.PolymorphismNameChanged(this, EventArgs.Empty);
			}
		}
	}
}
