<xsl:stylesheet xmlns:imscp="http://www.imsglobal.org/xsd/imscp_v1p1" xmlns:adlcp2004="http://www.adlnet.org/xsd/adlcp_v1p3" xmlns:imsss="http://www.imsglobal.org/xsd/imsss" xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns="http://www.imsproject.org/xsd/imscp_rootv1p1p2" xmlns:adlcp="http://www.adlnet.org/xsd/adlcp_rootv1p2" exclude-result-prefixes="imscp adlcp2004 imsss" version="1.0">
	<xsl:output indent="yes" encoding="utf-8" method="xml"/>
	<xsl:template match="/imscp:manifest">
		<manifest xsi:schemaLocation="http://www.imsproject.org/xsd/imscp_rootv1p1p2 imscp_rootv1p1p2.xsd http://www.adlnet.org/xsd/adlcp_rootv1p2 adlcp_rootv1p2.xsd http://www.imsglobal.org/xsd/imsmd_rootv1p2p1 imsmd_rootv1p2p1.xsd">
			<xsl:copy-of select="@identifier|@version"/>
			<xsl:apply-templates/>
		</manifest>
	</xsl:template>
	<!-- organizations, organization, title, resources, resource, file and dependency keep their names and attributes -->
	<xsl:template match="imscp:*">
		<xsl:element name="{local-name()}">
			<xsl:copy-of select="@*[namespace-uri() = '' or namespace-uri() = 'http://www.w3.org/XML/1998/namespace']"/>
			<xsl:for-each select="@adlcp2004:scormType">
				<xsl:attribute name="adlcp:scormtype"><xsl:value-of select="."/></xsl:attribute>
			</xsl:for-each>
			<xsl:apply-templates/>
		</xsl:element>
	</xsl:template>
	<xsl:template match="imscp:metadata">
		<metadata>
			<schema>ADL SCORM</schema>
			<schemaversion>1.2</schemaversion>
			<xsl:for-each select="adlcp2004:location">
				<adlcp:location><xsl:value-of select="."/></adlcp:location>
			</xsl:for-each>
		</metadata>
	</xsl:template>
	<!-- SCORM 1.2 order: title, item, metadata, maxtimeallowed, timelimitaction, datafromlms, masteryscore; sequencing is dropped -->
	<xsl:template match="imscp:item">
		<item>
			<xsl:copy-of select="@*[namespace-uri() = '']"/>
			<xsl:apply-templates select="imscp:title|imscp:item|imscp:metadata"/>
			<xsl:for-each select="imsss:sequencing/imsss:limitConditions/@attemptAbsoluteDurationLimit">
				<!-- PT#H#M#S, where any part may be missing, becomes HH:MM:SS -->
				<xsl:variable name="time" select="substring-after(., 'T')"/>
				<xsl:variable name="minutes" select="concat(substring-after($time, 'H'), substring($time, 1 div not(contains($time, 'H'))))"/>
				<xsl:variable name="seconds" select="concat(substring-after($minutes, 'M'), substring($minutes, 1 div not(contains($minutes, 'M'))))"/>
				<adlcp:maxtimeallowed><xsl:value-of select="concat(format-number(concat('0', substring-before($time, 'H')), '00'), ':', format-number(concat('0', substring-before($minutes, 'M')), '00'), ':', format-number(concat('0', substring-before($seconds, 'S')), '00'))"/></adlcp:maxtimeallowed>
			</xsl:for-each>
			<xsl:for-each select="adlcp2004:timeLimitAction">
				<adlcp:timelimitaction><xsl:value-of select="."/></adlcp:timelimitaction>
			</xsl:for-each>
			<xsl:for-each select="adlcp2004:dataFromLMS">
				<adlcp:datafromlms><xsl:value-of select="."/></adlcp:datafromlms>
			</xsl:for-each>
			<xsl:for-each select="imsss:sequencing/imsss:objectives/imsss:primaryObjective/imsss:minNormalizedMeasure">
				<adlcp:masteryscore><xsl:value-of select="."/></adlcp:masteryscore>
			</xsl:for-each>
		</item>
	</xsl:template>
	<xsl:template match="*"/>
</xsl:stylesheet>
