<xsl:stylesheet xmlns:imscp="http://www.imsproject.org/xsd/imscp_rootv1p1p2" xmlns:adlcp="http://www.adlnet.org/xsd/adlcp_rootv1p2" xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns="http://www.imsglobal.org/xsd/imscp_v1p1" xmlns:imsss="http://www.imsglobal.org/xsd/imsss" exclude-result-prefixes="imscp adlcp" version="1.0">
	<xsl:output indent="yes" encoding="utf-8" method="xml"/>
	<xsl:template match="/imscp:manifest">
		<manifest xmlns:adlcp="http://www.adlnet.org/xsd/adlcp_v1p3" xsi:schemaLocation="http://www.imsglobal.org/xsd/imscp_v1p1 imscp_v1p1.xsd http://www.adlnet.org/xsd/adlcp_v1p3 adlcp_v1p3.xsd http://www.imsglobal.org/xsd/imsss imsss_v1p0.xsd">
			<xsl:copy-of select="@identifier|@version"/>
			<xsl:apply-templates/>
		</manifest>
	</xsl:template>
	<!-- organizations, organization, title, resources, resource, file and dependency keep their names and attributes -->
	<xsl:template match="imscp:*">
		<xsl:element name="{local-name()}">
			<xsl:copy-of select="@*[namespace-uri() = '' or namespace-uri() = 'http://www.w3.org/XML/1998/namespace']"/>
			<xsl:apply-templates select="@adlcp:scormtype|node()"/>
		</xsl:element>
	</xsl:template>
	<xsl:template match="imscp:metadata">
		<metadata>
			<schema>ADL SCORM</schema>
			<schemaversion>2004 3rd Edition</schemaversion>
			<xsl:apply-templates select="adlcp:location"/>
		</metadata>
	</xsl:template>
	<!-- SCORM 2004 order: title, item, metadata, timeLimitAction, dataFromLMS, sequencing; prerequisites are dropped -->
	<xsl:template match="imscp:item">
		<item>
			<xsl:copy-of select="@*[namespace-uri() = '']"/>
			<xsl:apply-templates select="imscp:title|imscp:item|imscp:metadata|adlcp:timelimitaction|adlcp:datafromlms"/>
			<xsl:if test="adlcp:maxtimeallowed|adlcp:masteryscore">
				<imsss:sequencing>
					<xsl:for-each select="adlcp:maxtimeallowed">
						<imsss:limitConditions attemptAbsoluteDurationLimit="PT{number(substring-before(., ':'))}H{number(substring-before(substring-after(., ':'), ':'))}M{number(substring-after(substring-after(., ':'), ':'))}S"/>
					</xsl:for-each>
					<xsl:for-each select="adlcp:masteryscore">
						<imsss:objectives>
							<imsss:primaryObjective satisfiedByMeasure="true">
								<imsss:minNormalizedMeasure><xsl:value-of select="."/></imsss:minNormalizedMeasure>
							</imsss:primaryObjective>
						</imsss:objectives>
					</xsl:for-each>
				</imsss:sequencing>
			</xsl:if>
		</item>
	</xsl:template>
	<xsl:template match="@adlcp:scormtype">
		<xsl:attribute name="adlcp:scormType" namespace="http://www.adlnet.org/xsd/adlcp_v1p3"><xsl:value-of select="."/></xsl:attribute>
	</xsl:template>
	<xsl:template match="adlcp:location">
		<xsl:element name="adlcp:location" namespace="http://www.adlnet.org/xsd/adlcp_v1p3"><xsl:value-of select="."/></xsl:element>
	</xsl:template>
	<xsl:template match="adlcp:timelimitaction">
		<xsl:element name="adlcp:timeLimitAction" namespace="http://www.adlnet.org/xsd/adlcp_v1p3"><xsl:value-of select="."/></xsl:element>
	</xsl:template>
	<xsl:template match="adlcp:datafromlms">
		<xsl:element name="adlcp:dataFromLMS" namespace="http://www.adlnet.org/xsd/adlcp_v1p3"><xsl:value-of select="."/></xsl:element>
	</xsl:template>
	<xsl:template match="*"/>
</xsl:stylesheet>
