<?xml version="1.0" encoding="utf-8"?>
<!-- Info pane of the assay window: the active primer set. Input: PrimerSet.BriefXml. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:output method="html" encoding="utf-8"/>
	<xsl:param name="index"/>
	<xsl:param name="type"/>
	<xsl:param name="offset" select="0"/>
	<xsl:param name="path"/>

	<xsl:template match="/PrimerSet">
		<html>
			<body>
				<p><b>Primer set #<xsl:value-of select="$index"/></b>, score <xsl:value-of select="Score"/> (<xsl:value-of select="Quality"/>)</p>
				<table border="1" cellspacing="0" cellpadding="2">
					<tr><th>Primer</th><th>Sequence (5'-3')</th><th>Position (5'-3')</th><th>Tm, &#176;C</th><th>GC, %</th><th>Warnings</th></tr>
					<xsl:apply-templates select="PCRPrimerPair/ParsedSequence|ParsedSequence"/>
				</table>
				<p>Amplicon: <xsl:value-of select="PCRPrimerPair/AmpliconLength"/> bp, GC <xsl:value-of select="PCRPrimerPair/GCContent"/> %</p>
				<p>Sequence to analyze: <xsl:value-of select="ParsedSequence/SequenceToAnalyze/Sequence"/></p>
				<xsl:for-each select="PCRPrimerPair/AnalysisStepResults/*/Warning|AnalysisStepResults/*/Warning">
					<p>Warning: <xsl:value-of select="."/></p>
				</xsl:for-each>
			</body>
		</html>
	</xsl:template>

	<xsl:template match="ParsedSequence">
		<tr>
			<td>
				<xsl:choose>
					<xsl:when test="@primerType='SequencingPrimer'">Sequencing</xsl:when>
					<xsl:when test="Reverse='True'">Reverse PCR</xsl:when>
					<xsl:otherwise>Forward PCR</xsl:otherwise>
				</xsl:choose>
				<xsl:if test="not(@primerType) and Reverse!=/PrimerSet/ParsedSequence/Reverse"> (biotinylated)</xsl:if>
				<xsl:if test="Name!=''"><xsl:value-of select="concat(' ', Name)"/></xsl:if>
			</td>
			<td><xsl:value-of select="Sequence"/></td>
			<td><xsl:value-of select="End5PrimingPosition + $offset + 1"/>-<xsl:value-of select="End3PrimingPosition + $offset + 1"/></td>
			<td><xsl:value-of select="MeltingTemperature"/></td>
			<td><xsl:value-of select="GCContent"/></td>
			<td>
				<xsl:for-each select=".//Warning">
					<xsl:value-of select="."/><br/>
				</xsl:for-each>
			</td>
		</tr>
	</xsl:template>
</xsl:stylesheet>
