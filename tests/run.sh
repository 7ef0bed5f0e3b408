#!/bin/bash
# Starts the service with ./start.sh, calls each web method with curl as a client would and compares its JSON.
cd "$(dirname "$0")/.."
./start.sh > /tmp/leave-start.log 2>&1 & server=$!
trap 'kill $server' EXIT
until curl -sf -o /dev/null http://127.0.0.1:8080/Leave.asmx; do
  kill -0 $server 2>/dev/null || { cat /tmp/leave-start.log; exit 1; }; sleep 1
done
passed=0 failed=0
call() { curl -s -d "$2" http://127.0.0.1:8080/Leave.asmx/$1; }
sql() { mariadb -N leavedb -e "$1"; }
check() { if [ "$2" == "$3" ]; then passed=$((passed+1)); else failed=$((failed+1)); echo "FAIL $1: $2"; fi; }
row() { printf '{"id":"%s","start":"%s 08:00","end":"x","type":"sick","remark":"%s","status":"%s","created":"2026-01-0%s","updated":"x"}' "$@"; }

sql "DELETE FROM account; DELETE FROM student; DELETE FROM record;
  INSERT INTO student VALUES ('1001','Li Lei'),('1002','Han Meimei');
  INSERT INTO account (id,pwd) VALUES ('1001','secret'),('1002','secret2')"

out=$(call Login 'id=1001&pwd=secret'); uuid=$(sql "SELECT uuid FROM account WHERE id='1001'")
check Login "${#uuid} $out" "36 {\"code\":\"1001\",\"remark\":\" \",\"id\":\"1001\",\"name\":\"Li Lei\",\"uuid\":\"$uuid\"}"
check "Login wrong pwd" "$(call Login 'id=1001&pwd=secret2')" '{"code":"1002","remark":"学号或者密码错误"}'

rec="id=1001&start=2099-01-05 08:00&end=2099-01-06&type=sick&remark=flu"
check NewRecord "$(call NewRecord "$rec&uuid=$uuid")" '{"code":"2001","remark":"success"}'
check "NewRecord stored" "$(sql 'SELECT id,start,end,type,remark,status FROM record')" "1001	2099-01-05 08:00	2099-01-06	sick	flu	2"
check "NewRecord empty field" "$(call NewRecord "id=1001&start=&end=x&type=x&remark=x&uuid=$uuid")" fail
check "NewRecord long remark" "$(call NewRecord "$rec$(printf %200s | tr ' ' x)&uuid=$uuid")" \
  "{\"code\":\"2004\",\"remark\":\"数据库异常Data too long for column 'remark' at row 1\"}"
call Login 'id=1001&pwd=secret' > /dev/null
check "NewRecord old uuid" "$(call NewRecord "$rec&uuid=$uuid")" '{"code":"2003","remark":"非法操作！"}'
check "NewRecord never logged in" "$(call NewRecord "${rec/1001/1002}&uuid=")" '{"code":"2003","remark":"非法操作！"}'

sql "DELETE FROM record; INSERT INTO record VALUES ('1001','2000-01-01 08:00','x','sick','a','2','2026-01-01','x'),
  ('1001','2000-01-03 08:00','x','sick','b','1','2026-01-03','x'), ('1001','2099-01-01 08:00','x','sick','c','2','2026-01-02','x'),
  ('1002','2099-01-01 08:00','x','sick','d','1','2026-01-04','x')"
mine="$(row 1001 2000-01-03 b 4 3),$(row 1001 2099-01-01 c 2 2),$(row 1001 2000-01-01 a 3 1)"
check QueryRecord "$(call QueryRecord id=1001)" "[$mine]"
check "QueryRecord empty id" "$(call QueryRecord id=)" fail
check QueryAllRecord "$(call QueryAllRecord)" "[$(row 1002 2099-01-01 d 1 4),$mine]"
check QueryAllStudent "$(call QueryAllStudent)" '[{"id":"1001","name":"Li Lei"},{"id":"1002","name":"Han Meimei"}]'

sql "UPDATE record SET start='soon 08:00', remark='\"x\\\\<b>' WHERE id='1002'; UPDATE student SET name='\"Han\\\\' WHERE id='1002'"
check "QueryRecord quote, start no date" "$(call QueryRecord id=1002)" "[$(row 1002 soon '\"x\\\u003cb\u003e' 1 4)]"
out=$(call Login 'id=1002&pwd=secret2')
check "Login quoted name" "${out%,\"uuid\"*}" '{"code":"1001","remark":" ","id":"1002","name":"\"Han\\"'

echo "$passed passed, $failed failed"
[ $failed == 0 ]
