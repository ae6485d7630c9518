<?xml version="1.0" encoding="utf-8"?>
<!-- Report of the active primer set. Input: CAssay.ActivePrimerSetXml(). -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:output method="html" encoding="utf-8"/>
	<xsl:param name="offset" select="0"/>
	<xsl:param name="type"/>
	<xsl:param name="path"/>
	<xsl:param name="reportType" select="'Complete'"/>
	<xsl:param name="index"/>

	<xsl:template match="/pdex">
		<xsl:variable name="set" select="PrimerSet"/>
		<html>
			<head><title><xsl:value-of select="concat($reportType, ' report: ', Name)"/></title></head>
			<body>
				<h2><xsl:value-of select="concat($reportType, ' report: ', Name)"/></h2>
				<table border="1" cellspacing="0" cellpadding="2">
					<tr><td>User</td><td><xsl:value-of select="User"/></td></tr>
					<tr><td>Description</td><td><xsl:value-of select="Description"/></td></tr>
					<tr><td>Created</td><td><xsl:value-of select="CreatedDate"/></td></tr>
					<tr><td>Changed</td><td><xsl:value-of select="ChangedDate"/></td></tr>
					<tr><td>Assay type</td><td><xsl:value-of select="$type"/></td></tr>
					<tr><td>Target</td><td><xsl:value-of select="concat(TargetPoly, ' ', TargetRegion/Representation, ' at ', TargetRegion/Start + $offset + 1)"/></td></tr>
					<tr><td>Notes</td><td><xsl:value-of select="Notes"/></td></tr>
				</table>

				<h3>Primer set #<xsl:value-of select="$index"/>, score <xsl:value-of select="$set/Score"/> (<xsl:value-of select="$set/Quality"/>)</h3>
				<table border="1" cellspacing="0" cellpadding="2">
					<tr><th>Primer</th><th>Sequence (5'-3')</th><th>Position (5'-3')</th><th>Tm, &#176;C</th><th>GC, %</th><th>Score</th><th>Warnings</th></tr>
					<xsl:for-each select="$set/PCRPrimerPair/ParsedSequence|$set/ParsedSequence">
						<tr>
							<td><xsl:apply-templates select="." mode="name"/></td>
							<td><xsl:value-of select="Sequence"/></td>
							<td><xsl:value-of select="End5PrimingPosition + $offset + 1"/>-<xsl:value-of select="End3PrimingPosition + $offset + 1"/></td>
							<td><xsl:value-of select="MeltingTemperature"/></td>
							<td><xsl:value-of select="GCContent"/></td>
							<td><xsl:value-of select="Score"/></td>
							<td><xsl:for-each select=".//Warning"><xsl:value-of select="."/><br/></xsl:for-each></td>
						</tr>
					</xsl:for-each>
				</table>
				<p>Amplicon: <xsl:value-of select="$set/PCRPrimerPair/AmpliconLength"/> bp, GC <xsl:value-of select="$set/PCRPrimerPair/GCContent"/> %, score <xsl:value-of select="$set/PCRPrimerPair/Score"/></p>
				<p>Sequence to analyze: <xsl:value-of select="$set/ParsedSequence/SequenceToAnalyze/Sequence"/></p>
				<pre><xsl:value-of select="ReportSequence"/></pre>

				<h3>Analysis results</h3>
				<xsl:apply-templates select="$set/PCRPrimerPair/ParsedSequence|$set/ParsedSequence|$set/ParsedSequence/SequenceToAnalyze" mode="steps"/>
				<xsl:apply-templates select="$set/PCRPrimerPair" mode="steps"/>
				<xsl:apply-templates select="$set" mode="steps"/>
			</body>
		</html>
	</xsl:template>

	<xsl:template match="*" mode="steps">
		<h4><xsl:apply-templates select="." mode="name"/></h4>
		<table border="1" cellspacing="0" cellpadding="2">
			<tr><th>Analysis</th><th>Penalty</th><th>Weight</th><th>Results</th><th>Warnings</th></tr>
			<xsl:for-each select="AnalysisStepResults/*">
				<tr>
					<td><xsl:value-of select="name()"/></td>
					<td><xsl:value-of select="Penalty"/></td>
					<td><xsl:value-of select="ScoreWeight"/></td>
					<td><xsl:for-each select="IntermediateResult[@brief='True']"><xsl:value-of select="concat(@name, ': ', .)"/><br/></xsl:for-each></td>
					<td><xsl:for-each select="Warning"><xsl:value-of select="."/><br/></xsl:for-each></td>
				</tr>
			</xsl:for-each>
		</table>
	</xsl:template>

	<xsl:template match="ParsedSequence" mode="name">
		<xsl:choose>
			<xsl:when test="@primerType='SequencingPrimer'">Sequencing primer</xsl:when>
			<xsl:when test="Reverse='True'">Reverse PCR primer</xsl:when>
			<xsl:otherwise>Forward PCR primer</xsl:otherwise>
		</xsl:choose>
		<xsl:if test="@primerType='PCRPrimer' and Reverse!=../../ParsedSequence/Reverse"> (biotinylated)</xsl:if>
		<xsl:if test="Name!=''"><xsl:value-of select="concat(' ', Name)"/></xsl:if>
	</xsl:template>
	<xsl:template match="SequenceToAnalyze" mode="name">Sequence to analyze</xsl:template>
	<xsl:template match="PCRPrimerPair" mode="name">PCR primer pair</xsl:template>
	<xsl:template match="PrimerSet" mode="name">Primer set</xsl:template>
</xsl:stylesheet>
