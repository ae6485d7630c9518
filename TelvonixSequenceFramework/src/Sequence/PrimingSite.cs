using System;
using System.Text;
using System.IO;
using System.Xml;
using Telvonix.SequenceFramework.Interfaces;
using Telvonix.SequenceFramework.Exceptions;
using Telvonix.SequenceFramework.Analysis;


namespace Telvonix.SequenceFramework.Sequence
{
	/// <summary>
	/// Represents a valid region on a DNA sequence for priming to occur. The PrimingSite has several
	/// operational and comparison methods built-in, along with methods for checking the
	/// allele specificity.
	/// </summary>
	public class PrimingSite : IComparable, IXml, ICloneable, IResult, ITestCase
	{
		private Duplex duplex;
		private int[] alleleSpecificityProfile;
		private PrimingPosition leftPrimingPosition, rightPrimingPosition;
		//Whether this site is priming in reverse compared to the template orientation.
		private bool reversePriming; 
	
		private Template template; 

		private double penalty;
		private double complementarityPenalty;

		/// <summary>
		/// Constructor for class PrimingSite.
		/// </summary>
		public PrimingSite()
		{
		}

		
		/// <summary>
		/// Constructor for class PrimingSite.
		/// </summary>
		/// <param name="duplex">The Duplex which represents this region.</param>
		/// <param name="template"></param>
		/// <param name="alleleSpecificityProfile"></param>
		/// <param name="leftPrimingPosition">PrimingPosition for the left side of the annealing.</param>
		/// <param name="rightPrimingPosition">PrimingPosition for the right side of the annealing.</param>
		/// <param name="reversePriming">Whether priming primary occurs from the right.</param>
		public PrimingSite( Duplex duplex, Template template, int[] alleleSpecificityProfile, PrimingPosition leftPrimingPosition, 
			PrimingPosition rightPrimingPosition, bool reversePriming)
		{
			this.duplex = duplex;
			this.alleleSpecificityProfile = alleleSpecificityProfile;
			this.leftPrimingPosition = leftPrimingPosition;
			this.rightPrimingPosition = rightPrimingPosition;
			this.reversePriming = reversePriming;
			this.template = template;
		}


        /// <summary>
        /// Builds the duplex, then penalizes. Penalize runs last because it can read the duplex.
        /// With reverse priming the template is the upper strand. Otherwise the primer is upper,
        /// and the offset is minus its start. For example, a right position of 29 and a length of
        /// 20 give -(29 - 20 + 1) = -10. A null primer leaves the duplex null and skips penalizing.
        /// </summary>
        public PrimingSite(IPenalizing analysisStep, Primer primer, Template template, AllelicSubstring substring, bool reversePriming)
        {
			this.leftPrimingPosition = substring.LeftPrimingPosition;
			this.rightPrimingPosition = substring.RightPrimingPosition;
			this.reversePriming = reversePriming;
			this.alleleSpecificityProfile = substring.AlleleSpecificityProfile;
            this.template = template;

			if (primer != null)
			{
				String upperStrand;
				String lowerStrand;
				int positionsBeyondLowerStart;
				if (reversePriming) 
				{
					upperStrand = template.ToString(substring.AlleleSpecificityProfile);
					lowerStrand = primer.ReverseSequence;
					positionsBeyondLowerStart = template.AlleleSpecificPosition(substring.LeftPrimingPosition, alleleSpecificityProfile);
				}
				else 
				{
					upperStrand = primer.ToString();
					lowerStrand = template.ToComplementaryString(substring.AlleleSpecificityProfile);
					positionsBeyondLowerStart = -(template.AlleleSpecificPosition((substring.RightPrimingPosition), alleleSpecificityProfile)-primer.Length+1);
				}

				duplex = new Duplex(new Annealing(upperStrand, lowerStrand, positionsBeyondLowerStart, upperStrand.Length, reversePriming));
				analysisStep.Penalize( this );
			}
        }

		/// <summary>
		/// Constructor for class PrimingSite. Builds a PrimingSite from an XmlNode
		/// </summary>
		/// <param name="pSiteNode"></param>
		public PrimingSite( XmlNode pSiteNode, Template template )
		{
			this.template = template;

			leftPrimingPosition = new PrimingPosition();
			leftPrimingPosition.Offset 
				= Int32.Parse( pSiteNode.SelectSingleNode("LeftPrimingPosition").InnerText );
			leftPrimingPosition.Target 
				= (Subsequence) template.Subsequences[ Int32.Parse(pSiteNode.SelectSingleNode("LeftPrimingTargetIndex").InnerText)];

			rightPrimingPosition = new PrimingPosition();
			rightPrimingPosition.Offset 
				= Int32.Parse( pSiteNode.SelectSingleNode("RightPrimingPosition").InnerText );
			rightPrimingPosition.Target 
				= (Subsequence) template.Subsequences[ Int32.Parse(pSiteNode.SelectSingleNode("RightPrimingTargetIndex").InnerText)];

			reversePriming = Convert.ToBoolean( pSiteNode.SelectSingleNode("ReversePriming").InnerText );

			XmlNode apsNode = pSiteNode.SelectSingleNode("AlleleSpecificityProfiles");
			// The array length is the child count. Child element names are not checked.
			alleleSpecificityProfile = new int[ apsNode.ChildNodes.Count ];
			int index = 0;
			foreach( XmlNode apNode in apsNode.ChildNodes )
				alleleSpecificityProfile[index++] = Int32.Parse( apNode.InnerText );

			duplex = new Duplex( new Annealing( pSiteNode.SelectSingleNode("Annealing") ) );
		}
		
		/// <summary>
		/// Constructor for class PrimingSite.
		/// </summary>
		public PrimingSite( byte[] data, Template template )
		{
			this.template = template;
			ReadFromStream( data, template );
		}

		/// <summary>
		/// Returns the position in the subsequence prior to the point of the priming.
		/// </summary>
		/// <returns>The position in the subsequence prior to the point of priming.</returns>
		public int Position
		{
			get
			{
				// Uses the directional position: the right end for forward priming, the left end
				// for reverse.
				return this.PrimingPosition.Target.Position + this.PrimingPosition.Offset;
			}
		}

		/// <summary>
		/// Returns how well this Duplex performs in the annealing process. Lower values
		/// represent a better evaluation (between 0 and 100).
		/// </summary>
		/// <returns>Indicates how well this Duplex will perform when used in the
		/// priming and annealing process.
		/// </returns>
		public double ComplementarityPenalty
		{
			get
			{
				return complementarityPenalty;
			}
			set
			{
				complementarityPenalty = value;
			}
		}

		public double Penalty
		{
			get
			{
				return penalty;
			}
			set
			{
				penalty = value;
			}
		}

		/// <summary>
		/// The position in the subsequence prior to the left point of the priming.
		/// </summary>
		/// <returns>The position in the subsequence prior to the left point of the priming.</returns>
		public int LeftPosition
		{
			get
			{
				return leftPrimingPosition.Target.Position + leftPrimingPosition.Offset;
			}
		}

		/// <summary>
		/// The PrimingPosition object on the left side of the annealing.
		/// </summary>
		/// <returns>The PrimingPosition object on the left side of the annealing.</returns>
		public PrimingPosition LeftPrimingPosition
		{
			get
			{
				return leftPrimingPosition;
			}
		}

		/// <summary>
		/// The position in the subsequence prior to the right point of the priming.
		/// </summary>
		/// <returns>The position in the subsequence prior to the right point of the priming.</returns>
		public int RightPosition
		{
			get
			{
				return rightPrimingPosition.Target.Position + rightPrimingPosition.Offset;
			}
		}

		/// <summary>
		/// The PrimingPosition object on the right side of the annealing.
		/// </summary>
		/// <returns>The PrimingPosition object on the right side of the annealing.</returns>
		public PrimingPosition RightPrimingPosition
		{
			get
			{
				return rightPrimingPosition;
			}
		}

		/// <summary>
		/// Returns the priming position. Note that the priming position returned is
		/// <b>directional</b>, and as such doesn't return the left or right priming
		/// error, but provides vector-based information regarding the rule used to
		/// prime in the direction required.
		/// </summary>
		/// <returns>PrimingPosition The priming position.</returns>
		public PrimingPosition PrimingPosition
		{
			get 
			{
				if( !reversePriming )
					return this.RightPrimingPosition;
				return this.LeftPrimingPosition;
			}
		}

		/// <summary>
		/// Get the directional status of the annealing. When a normal primer sequence is
		/// to be used, this value should be set to false.
		/// </summary>
		/// <returns>A Boolean indicating whether the right side of the annealing is where
		/// the 3' terminal region that pyrosequences against is located.
		/// </returns>
		public bool ReversePriming
		{
			get 
			{
				return reversePriming;
			}
		}

		public int AlleleSpecificityProfile( int subseqIdx )
		{
			return this.alleleSpecificityProfile[subseqIdx];
		}

		public int[] AlleleSpecificityProfile()
		{
			return this.alleleSpecificityProfile;
		}

		public Annealing Annealing
		{
			get
			{
				return duplex.Annealing;
			}
		}

        public Duplex Duplex {
		    get {
        	    return duplex;
			}
		}
	
		/// <summary>
		/// -1 in this site's profile matches any allele. For example, {-1, 2} accepts {0, 2} and
		/// {5, 2} but rejects {0, 1}. The lengths must be equal.
		/// </summary>
		public bool ValidAlleleSpecificity(int[] profile) {
			if (profile.Length != alleleSpecificityProfile.Length) 
				return false;
			for (int i = 0; i < profile.Length; i++) 
				if (alleleSpecificityProfile[i] != -1 && alleleSpecificityProfile[i] != profile[i]) 
					return false;
			return true;
		}

		/// <summary>
		/// Returns null when the annealing cannot be truncated. The new site shares the profile
		/// array and positions with this one, and its penalties start at 0.
		/// </summary>
		public PrimingSite GetTruncated(int upperStart, int upperLength, int lowerStart, int lowerLength) 
		{
			Annealing truncatedAnnealing = duplex.Annealing.GetTruncated(upperStart, upperLength, lowerStart, lowerLength);
			if (truncatedAnnealing == null)
				return null;
			return new PrimingSite( new Duplex(truncatedAnnealing), template, alleleSpecificityProfile, 
				leftPrimingPosition, rightPrimingPosition, this.ReversePriming );
		}


		public override string ToString()
		{
			return this.Duplex.ToString();
		}

		/// <summary>
		/// Orders by penalty in descending order, so higher penalties sort first. obj must be a
		/// PrimingSite.
		/// </summary>
		public int CompareTo(object obj) 
		{
			if (this.Penalty > ((PrimingSite) obj).Penalty)
				return -1;
			else if (this.Penalty < ((PrimingSite) obj).Penalty)
				return 1;
			return 0;
		}

		public virtual string Xml
		{
			get
			{
				StringBuilder xml 
					= new StringBuilder("<PrimingSite>");
				xml.Append("<LeftPrimingPosition>");
				xml.Append(leftPrimingPosition.Offset);
				xml.Append("</LeftPrimingPosition>");
				xml.Append("<LeftPrimingTargetIndex>");
				xml.Append(template.Subsequences.IndexOf(leftPrimingPosition.Target));
				xml.Append("</LeftPrimingTargetIndex>");
				xml.Append("<RightPrimingPosition>");
				xml.Append(rightPrimingPosition.Offset);
				xml.Append("</RightPrimingPosition>");
				xml.Append("<RightPrimingTargetIndex>");
				xml.Append(template.Subsequences.IndexOf(rightPrimingPosition.Target));
				xml.Append("</RightPrimingTargetIndex>");
				xml.Append("<ReversePriming>");
				xml.Append(reversePriming);
				xml.Append("</ReversePriming>");
				xml.Append("<AlleleSpecificityProfiles>");
				for (int i=0; i<=alleleSpecificityProfile.GetUpperBound(0); i++) 
				{
					xml.Append("<int>");
					xml.Append(alleleSpecificityProfile[i]);
					xml.Append("</int>");
				}
				xml.Append("</AlleleSpecificityProfiles>");
				xml.Append(duplex.Annealing.Xml);
				xml.Append("</PrimingSite>");
				return xml.ToString();
			}

			set
			{
				throw new NorlaroException( "Method not implemented. Use PrimingSite(XmlNode, Template) constructor" );
			}
		}
		
		/// <summary>
		/// Shallow copy: the duplex, profile array and positions are shared, and the penalties are
		/// not carried over.
		/// </summary>
		public object Clone()
		{
			return new PrimingSite(this.duplex, this.template, this.alleleSpecificityProfile, 
				this.leftPrimingPosition, this.rightPrimingPosition, this.reversePriming);
		}

		/// <summary>
		/// Layout: left offset, left index, right offset and right index as Int16; a bool; the
		/// profile count as Int16 followed by each entry as Int16; then the annealing byte length
		/// as Int32 and its bytes. Values are cut to 16 bits. ReadFromStream must follow the same
		/// order.
		/// </summary>
		public byte[] WriteToStream()
		{
			MemoryStream ms = new MemoryStream();
			PDEXBinaryWriter bw = new PDEXBinaryWriter(ms);

			bw.Write((Int16) leftPrimingPosition.Offset);
			bw.Write((Int16) template.Subsequences.IndexOf(leftPrimingPosition.Target));

			bw.Write((Int16) rightPrimingPosition.Offset);
			bw.Write((Int16) template.Subsequences.IndexOf(rightPrimingPosition.Target));

			bw.Write(reversePriming);

			bw.Write((Int16) alleleSpecificityProfile.GetLength(0));
			for (int i=0; i<alleleSpecificityProfile.GetLength(0); i++) 			
			{
				bw.Write((Int16) alleleSpecificityProfile[i]);
			}

			byte[] buffer = duplex.Annealing.WriteToStream();
			int length = buffer.GetLength(0);
			bw.Write(length);
			bw.Write(buffer);

			// Trimming must happen before Close, because Capacity cannot be set on a closed
			// stream. Without it, GetBuffer would also return the unused tail.
			ms.Capacity = (int)ms.Length;
			bw.Close();
			ms.Close();

			return ms.GetBuffer();
		}

		/// <summary>
		/// Subsequence indices are resolved against the template field, so that field must be set
		/// before this call, as the byte[] constructor does.
		/// </summary>
		public void ReadFromStream(byte[] data, Template template)
		{
			MemoryStream ms = new MemoryStream(data);
			PDEXBinaryReader br = new PDEXBinaryReader(ms);

			leftPrimingPosition = new PrimingPosition();
			rightPrimingPosition = new PrimingPosition();

			leftPrimingPosition.Offset = br.ReadInt16();
			leftPrimingPosition.Target = (Subsequence) this.template.Subsequences[br.ReadInt16()];

			rightPrimingPosition.Offset = br.ReadInt16();
			rightPrimingPosition.Target = (Subsequence) this.template.Subsequences[br.ReadInt16()];
			reversePriming = br.ReadBoolean();

			alleleSpecificityProfile = new int[br.ReadInt16()];
			for (int i=0; i<=alleleSpecificityProfile.GetUpperBound(0); i++)
				alleleSpecificityProfile[i] = br.ReadInt16();

			int length = br.ReadInt32();
			byte[] buffer = br.ReadBytes(length);
			
			Annealing annealing = new Annealing(buffer, template);
			duplex = new Duplex(annealing);

			br.Close();
			ms.Close();
		}

		public void Load(XmlNode xmlTestCase)
		{
			string templateSequence = xmlTestCase.SelectSingleNode("TemplateSequence").InnerText;
			string primerSequence = xmlTestCase.SelectSingleNode("PrimerSequence").InnerText;

			template = new Template(templateSequence);
			leftPrimingPosition = new PrimingPosition((Subsequence)template.Subsequences[0], 0);
			rightPrimingPosition = new PrimingPosition((Subsequence)template.Subsequences[0], primerSequence.Length-1);

			reversePriming = true;
			alleleSpecificityProfile = new int[1];
			
			// The template string is built while the single profile entry is still 0. It becomes
			// the wildcard -1 only afterwards, so the stored site accepts any allele.
			duplex = new Duplex(new Annealing(template.ToString(this.alleleSpecificityProfile), primerSequence, 0, primerSequence.Length, true));
			
			alleleSpecificityProfile[0] = -1;
		}


    }
}
