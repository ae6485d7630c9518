<?xml version="1.0" encoding="utf-8"?>
<!-- Entry of a saved assay: its final primer set in short form. Input: CAssay.FinalPrimerSetXml(). -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:output method="xml" encoding="utf-8"/>

	<xsl:template match="/pdex">
		<xsl:variable name="seq" select="PrimerSet/ParsedSequence[@primerType='SequencingPrimer']"/>
		<Entry>
			<Name><xsl:value-of select="Name"/></Name>
			<Application><xsl:value-of select="Application"/></Application>
			<TargetPoly><xsl:value-of select="TargetPoly"/></TargetPoly>
			<Score><xsl:value-of select="PrimerSet/Score"/></Score>
			<xsl:for-each select="PrimerSet/PCRPrimerPair/ParsedSequence">
				<xsl:variable name="name">
					<xsl:choose>
						<xsl:when test="Reverse='True'">ReversePCRPrimer</xsl:when>
						<xsl:otherwise>ForwardPCRPrimer</xsl:otherwise>
					</xsl:choose>
				</xsl:variable>
				<xsl:element name="{$name}">
					<xsl:attribute name="biotinylated"><xsl:value-of select="Reverse!=$seq/Reverse"/></xsl:attribute>
					<xsl:value-of select="Sequence"/>
				</xsl:element>
			</xsl:for-each>
			<SequencingPrimer><xsl:value-of select="$seq/Sequence"/></SequencingPrimer>
			<SequenceToAnalyze><xsl:value-of select="$seq/SequenceToAnalyze/Sequence"/></SequenceToAnalyze>
			<xsl:copy-of select="Polymorphisms"/>
		</Entry>
	</xsl:template>
</xsl:stylesheet>
