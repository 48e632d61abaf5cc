<?xml version="1.0" encoding="UTF-8"?>
<xsl:stylesheet xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:lom="http://ltsc.ieee.org/xsd/LOM" xmlns="http://www.imsglobal.org/xsd/imsmd_rootv1p2p1" xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance" exclude-result-prefixes="lom" version="1.0">
	<xsl:output encoding="utf-8"/>
	<xsl:template match="lom:lom">
		<lom xsi:schemaLocation="http://www.imsglobal.org/xsd/imsmd_rootv1p2p1 imsmd_rootv1p2p1.xsd">
			<xsl:apply-templates/>
		</lom>
	</xsl:template>
	<xsl:template match="lom:*">
		<xsl:element name="{local-name()}"><xsl:apply-templates/></xsl:element>
	</xsl:template>
	<xsl:template match="lom:string">
		<langstring>
			<xsl:if test="@language"><xsl:attribute name="xml:lang"><xsl:value-of select="@language"/></xsl:attribute></xsl:if>
			<xsl:value-of select="."/>
		</langstring>
	</xsl:template>
	<!-- a vocabulary's source and value hold a langstring -->
	<xsl:template match="lom:source|lom:value">
		<xsl:element name="{local-name()}"><langstring xml:lang="x-none"><xsl:value-of select="."/></langstring></xsl:element>
	</xsl:template>
</xsl:stylesheet>
