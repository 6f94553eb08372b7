#!/usr/bin/env bash
# Sets up what the back end needs on this machine and starts the stand-ins; running it again does
# no harm. Source it (". stubs/start.sh") so that the shell keeps the Kerberos settings:
# - a Kerberos realm of the project's own (Debian's krb5-kdc) in a scratch folder, with the
#   principal MSSQLSvc/localhost and a ticket for the user who runs it, for Integrated Security;
# - test certificates with their private keys in Mono's LocalMachine "My" store;
# - the SQL Server stand-in (stubs/SqlServer) on localhost:1433, with schema.sql;
# - the web services on port 80: nginx hands /processpurchaseorder (the supplier's service) and
#   /ReceiveInvoice (stubs/ReceiveInvoice) to Mono's fastcgi-mono-server4 (Debian's xsp4 no longer
#   starts with Mono 6.8's Mono.Security).
# Build the solution first.
backend=$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)
run=${BACKEND_RUN:-/tmp/backend}
mkdir -p "$run"
export KRB5_CONFIG=$run/krb5.conf KRB5_KDC_PROFILE=$run/kdc.conf KRB5CCNAME=FILE:$run/ccache
user=$(id -un)

if [ ! -f "$run/principal" ]; then
	cat > "$KRB5_CONFIG" <<CONF
[libdefaults]
	default_realm = BACKEND.TEST
	dns_lookup_kdc = false
	dns_lookup_realm = false
	dns_canonicalize_hostname = false
	rdns = false
[realms]
	BACKEND.TEST = {
		kdc = localhost
	}
[domain_realm]
	localhost = BACKEND.TEST
CONF
	cat > "$KRB5_KDC_PROFILE" <<CONF
[realms]
	BACKEND.TEST = {
		database_name = $run/principal
		key_stash_file = $run/stash
		acl_file = $run/kadm5.acl
	}
CONF
	kdb5_util create -s -r BACKEND.TEST -P "$(head -c 12 /dev/urandom | base64)" >/dev/null 2>&1
	kadmin.local -q "addprinc -randkey $user" >/dev/null 2>&1
	kadmin.local -q "addprinc -randkey MSSQLSvc/localhost" >/dev/null 2>&1
	kadmin.local -q "ktadd -k $run/user.keytab $user" >/dev/null 2>&1
fi
pgrep -x krb5kdc >/dev/null || krb5kdc -P "$run/krb5kdc.pid"
kinit -k -t "$run/user.keytab" "$user"

# name, subject, key usage
for certificate in "Manufacturer:digitalSignature,keyEncipherment,dataEncipherment" \
	"Supplier:digitalSignature,keyEncipherment,dataEncipherment" "Signing Only:digitalSignature"; do
	name=${certificate%%:*}
	if ! certmgr -list -c -m My 2>/dev/null | grep "CN=$name," >/dev/null; then
		openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -keyout "$run/key.pem" -out "$run/cert.pem" \
			-subj "/CN=$name/O=Back end test" -addext "subjectKeyIdentifier=hash" \
			-addext "keyUsage=${certificate#*:}" 2>/dev/null
		openssl pkcs12 -export -macalg sha1 -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES \
			-in "$run/cert.pem" -inkey "$run/key.pem" -out "$run/cert.pfx" -passout pass:test
		certmgr -add -c -m -p test My "$run/cert.pfx" >/dev/null 2>&1
		certmgr -importKey -m -p test My "$run/cert.pfx" >/dev/null 2>&1
		rm -f "$run/key.pem" "$run/cert.pfx"
	fi
done

if ! (exec 3<>/dev/tcp/localhost/1433) 2>/dev/null; then
	mono "$backend/stubs/SqlServer/bin/Debug/SqlServer.exe" "$backend/schema.sql" > "$run/sqlserver.log" 2>&1 &
	for i in $(seq 50); do (exec 3<>/dev/tcp/localhost/1433) 2>/dev/null && break; sleep 0.2; done
fi

if ! pgrep -f fastcgi-mono-server4 >/dev/null; then
	rm -f "$run/fastcgi.sock"
	fastcgi-mono-server4 --socket=unix --filename="$run/fastcgi.sock" \
		--applications="/processpurchaseorder:$backend/004_CommonLib/src/processpurchaseorder,/ReceiveInvoice:$backend/stubs/ReceiveInvoice" \
		> "$run/fastcgi.log" 2>&1 &
fi
if ! pgrep -f "nginx -c $run/nginx.conf" >/dev/null; then
	cat > "$run/nginx.conf" <<CONF
user root;
pid $run/nginx.pid;
error_log $run/nginx.log;
events {
}
http {
	access_log off;
	server {
		listen localhost:80;
		location / {
			include /etc/nginx/fastcgi_params;
			fastcgi_param PATH_INFO "";
			fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
			fastcgi_pass unix:$run/fastcgi.sock;
		}
	}
}
CONF
	nginx -c "$run/nginx.conf"
fi
for i in $(seq 100); do
	curl -s -o /dev/null -f "http://localhost/processpurchaseorder/PurchasingSvc.asmx?wsdl" && break
	sleep 0.3
done
